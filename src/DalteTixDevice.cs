using DalteTix.Entrys;
using DalteTix.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace DalteTix
{
    /// <summary>
    /// Device contract implemented per connection; members cover the bridge server, file transfer,
    /// packages, processes, CPU sampling, root and logcat.
    /// </summary>
    public interface DalteTixDevice
    {

        bool IsConnected { get; }

        bool IsGloabFramework { get; }

        DeviceData TomDeviceData { get; }

        bool IsServerRunning();

        Version ServerVersion();

        string CatFile(string remote);

        bool Exist(string file);

        void ReStartServer();

        Task<bool> PushAsync(string local, string remote);

        /// <summary>
        /// The permissions default is written as decimal 777, not octal, so an implementation must
        /// interpret it as the mode digits.
        /// </summary>
        Task PushAsync(Stream file, string remote,int permissions = 777);

        Task<bool> PullAsync(string local, string remote);

        Task<Stream> PullAsync(string remote);

        Task<bool> DeleteAsync(string remote);

        int SdkVersion();

        AndroidAbi Abi();

        bool Art();

        /// <summary>
        /// Interval is the sampling gap in milliseconds between two CPU readings.
        /// </summary>
        double GetCpuUsage(int interval = 500);

        bool IsAdbRoot();

        RootState GetRootState();

        bool IsRooted();

        bool SetSystemWriteable();

        void InistallApk(string apkPath, bool reinstall = false);

        bool UnInstallApk(string packageName);

        string GetPackageVersion(string packageNmae);

        void StartActivity(string activityName, bool isWait);

        void StartService(string service_name);

        void StopService(string service_name);

        string Model();

        string Brand();

        Version SystemVersion();

        string GetAppUid(string appName);

        bool IsSelinuxOpened();

        bool CloseSelinux();

        void Copy(string from, string to);

        void Move(string from, string to);

        bool Is64Process(int pid);

        void KillProcess(int pid);

        void KillProcess(string packageName);

        string GetDeviceImei();

        int GetProcessCpuTime(int pid);

        int GetCpuTotalTime();

        /// <summary>
        /// Interval is the sampling gap in milliseconds between two process CPU readings.
        /// </summary>
        AndroidProcessCpu GetProcessCpu(int pid, int interval = 100);

        int GetThreadCpuTime(int pid, int tid);

        DeviceState GetState();

        IEnumerable<DeviceData> Devices();

        string GetPackagePath(string packageName);

        string GetTopViewProcessName();

        string DumpProcessStack(int pid);

        int GetPidByProcessName(string processName);

        string GetProcessNameByPid(int pid);

        IEnumerable<DeviceProcess> GetAndroidProcesses();

        List<AndroidCpuTime> GetCpuTime();

        string GetProperty(string property);

        void Root();

        void UnRoot();

        void Reboot();

        bool Remount();

        Dictionary<string, string> GetPackages();

        void Mkdir(string dir);

        void Chmod(string path, int attr);

        /// <summary>
        /// The callback receives each parsed entry until StopRunLogcat is awaited.
        /// </summary>
        void StartRunLogcat(Action<DeviceLogEntry> action, params string[] ids);

        void ClearLogcat();

        Task StopRunLogcat();

        Task<AdbCommandResult> CommandAsync(string command);

        /// <summary>
        /// throwError decides whether shell errors surface as AdbShellCommandException; isAutoClose
        /// decides whether the receiver is flushed automatically.
        /// </summary>
        Task<TomShellReceiver> ShellAsync(string command, bool throwError = true, bool isAutoClose = false);

        #region Process

        /// <summary>
        /// The limits are CPU percentages for the process and its threads; time_out bounds the
        /// wait.
        /// </summary>
        void WaitForCpuLow(int pid, int max_p_cpu = 20, int max_t_cpi = 10, int time_out = 10);

        bool IsHooked(int pid);

        #endregion

        #region Min

        /// <summary>
        /// 安装命令
        /// </summary>
        Task<bool> InstallCommand();

        /// <summary>
        /// 卸载命令
        /// </summary>
        Task<bool> UnInstallCommand();

        /// <summary>
        /// 安装 json
        /// </summary>
        Task<bool> InstallApiJson();

        /// <summary>
        /// 卸载 json
        /// </summary>
        Task<bool> UnInstallApiJson();

        /// <summary>
        /// Takes the process id of the process to hook.
        /// </summary>
        Task<bool> InstallHook(int pid);

        /// <summary>
        /// 卸载
        /// </summary>
        Task<bool> Uninstall();

        /// <summary>
        /// 包安装版本
        /// </summary>
        Task<string> GetAppsCommandDex();

        /// <summary>
        /// 获取软件的信息
        /// </summary>
        Task<string> GetAppInfo(string package);

        /// <summary>
        /// 使用命令 su
        /// </summary>
        Task<bool> Su();

        /// <summary>
        /// 关闭命令su
        /// </summary>
        void UnSu();

        #endregion
    }
}
