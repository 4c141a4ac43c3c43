using DalteTix.Entrys;
using DalteTix.Enums;
using DalteTix.Exceptions;
using DalteTix.Expends;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace DalteTix;

/// <summary>
/// One device, driven by running the adb program as "adb -s serial ..." for every call.
/// </summary>
public class TomDevice : DalteTixDevice
{
    private const string MinDir = "/data/local/tmp/";
    private static readonly string[] LogBuffers = { "main", "radio", "events", "system", "crash" };
    private readonly string serial;
    private bool su;
    private Process logcat;
    private Task logcatReader;

    public TomDevice(string serial) => this.serial = serial;

    public bool IsConnected => GetState() == DeviceState.Online;

    public bool IsGloabFramework => Exist(MinDir + "command") && Exist(MinDir + "api.json");

    public DeviceData TomDeviceData
    {
        get
        {
            var data = Devices().Find(x => x.Serial == serial);
            if (data != null) data.Brand = Brand();
            return data;
        }
    }

    private ProcessStartInfo StartInfo(string args) => new ProcessStartInfo("adb", $"-s {serial} {args}")
    {
        UseShellExecute = false,
        RedirectStandardInput = true,
        RedirectStandardOutput = true,
        RedirectStandardError = true
    };

    private (AdbCommandResult Result, int Code) Run(string args)
    {
        using (var process = Process.Start(StartInfo(args)))
        {
            process.StandardInput.Close();
            var error = process.StandardError.ReadToEndAsync();
            var result = new AdbCommandResult();
            result.Outputs.AddRange(Lines(process.StandardOutput.ReadToEnd()));
            result.Errors.AddRange(Lines(error.Result));
            process.WaitForExit();
            return (result, process.ExitCode);
        }
    }

    private static IEnumerable<string> Lines(string text) =>
        text.Split('\n').Take(text.Count(x => x == '\n') + (text == "" || text.EndsWith("\n") ? 0 : 1));

    private static string Text(AdbCommandResult result) => result.Outputs.Concat(result.Errors).JoinString("\n", x => x);

    private void Check(string args)
    {
        var (result, code) = Run(args);
        if (code != 0) throw Log(new AdbCommandExecException(Text(result)));
    }

    private Task<bool> Try(string args) => Task.Run(() =>
    {
        var (result, code) = Run(args);
        if (code != 0) Text(result).ToDeviceErrorLog();
        return code == 0;
    });

    private static T Log<T>(T ex) where T : Exception
    {
        ex.ToDeviceErrorLog();
        return ex;
    }

    private static string Quote(string arg) =>
        "\"" + Regex.Replace(Regex.Replace(arg, "(\\\\*)\"", "$1$1\\\""), "(\\\\+)$", "$1$1") + "\"";

    private static string Sh(string arg) => "'" + arg.Replace("'", "'\\''") + "'";

    private (AdbCommandResult Result, int Code) RunShell(string command) => Run("shell " + Quote(command));

    private TomShellReceiver Receive(string command, bool throwError, bool isAutoClose)
    {
        var (result, code) = RunShell(command);
        if (throwError && (code != 0 || result.Errors.Count > 0))
        {
            throw Log(new AdbShellCommandException((result.Errors.Count > 0 ? result.Errors : result.Outputs).JoinString("\n", x => x)));
        }
        var receiver = new TomShellReceiver();
        result.Outputs.ForEach(receiver.AddOutput);
        if (isAutoClose) receiver.Flush();
        return receiver;
    }

    private string Shell(string command, bool throwError = true) => Receive(command, throwError, false).Result;

    private string AsRoot(string command) => IsAdbRoot() ? command : "su -c " + Sh(command);

    public Task<AdbCommandResult> CommandAsync(string command) => Task.Run(() => Run(command).Result);

    public Task<TomShellReceiver> ShellAsync(string command, bool throwError = true, bool isAutoClose = false)
    {
        var line = su ? "su -c " + Sh(command) : command;
        return Task.Run(() => Receive(line, throwError, isAutoClose));
    }

    public bool IsServerRunning()
    {
        try
        {
            new TcpClient("localhost", 5037).Dispose();
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    public Version ServerVersion() => new Version(Run("version").Result.Outputs[0].GetStartStr("version "));

    public void ReStartServer()
    {
        Run("kill-server");
        Check("start-server");
        if (serial.Contains(":")) Check("connect " + serial);
    }

    private static DeviceState ToState(string word) =>
        word == "device" ? DeviceState.Online : word == "no" ? DeviceState.NoPermissions
        : Enum.TryParse(word, true, out DeviceState state) ? state : DeviceState.Unknown;

    public DeviceState GetState()
    {
        var (result, code) = Run("get-state");
        return code == 0 ? ToState(result.Outputs[0].Split(' ')[0]) : DeviceState.Offline;
    }

    public IEnumerable<DeviceData> Devices() => Run("devices -l").Result.Outputs.Skip(1).Where(x => x != "").ConvertTo(line =>
    {
        var words = line.Subn().Split(' ');
        string Value(string key) => words.Find(x => x.StartsWith(key + ":"))?.GetStartStr(":");
        var state = ToState(words[1]);
        return new DeviceData
        {
            Serial = words[0],
            State = state,
            Product = Value("product"),
            Model = Value("model"),
            Name = Value("device"),
            Usb = Value("usb"),
            TransportId = Value("transport_id"),
            Message = state == DeviceState.Unauthorized ? line.GetStartStr(words[1]).Trim() : null
        };
    });

    public Task<bool> PushAsync(string local, string remote) => Try($"push {Quote(local)} {Quote(remote)}");

    public Task PushAsync(Stream file, string remote, int permissions = 777) => Task.Run(() =>
    {
        var temp = Path.GetTempFileName();
        try
        {
            using (var stream = File.Create(temp)) file.CopyTo(stream);
            Check($"push {Quote(temp)} {Quote(remote)}");
            Chmod(remote, permissions);
        }
        finally
        {
            File.Delete(temp);
        }
    });

    public Task<bool> PullAsync(string local, string remote) => Try($"pull {Quote(remote)} {Quote(local)}");

    public Task<Stream> PullAsync(string remote) => Task.Run<Stream>(() =>
    {
        var temp = Path.GetTempFileName();
        try
        {
            Check($"pull {Quote(remote)} {Quote(temp)}");
            return new MemoryStream(File.ReadAllBytes(temp));
        }
        finally
        {
            File.Delete(temp);
        }
    });

    public Task<bool> DeleteAsync(string remote) => Task.Run(() =>
    {
        Shell("rm -rf " + Sh(remote));
        return !Exist(remote);
    });

    public string CatFile(string remote) => Shell("cat " + Sh(remote));

    public bool Exist(string file) => RunShell("ls -d " + Sh(file)).Code == 0;

    public void Mkdir(string dir) => Shell("mkdir -p " + Sh(dir));

    public void Chmod(string path, int attr) => Shell($"chmod {attr} {Sh(path)}");

    public void Copy(string from, string to) => Shell($"cp -r {Sh(from)} {Sh(to)}");

    public void Move(string from, string to) => Shell($"mv {Sh(from)} {Sh(to)}");

    public string GetProperty(string property) => Shell("getprop " + Sh(property)).Trim();

    public int SdkVersion() => GetProperty("ro.build.version.sdk").To<int>();

    public Version SystemVersion()
    {
        var release = GetProperty("ro.build.version.release");
        return new Version(release.Contains(".") ? release : release + ".0");
    }

    public string Model() => GetProperty("ro.product.model");

    public string Brand() => GetProperty("ro.product.brand");

    public AndroidAbi Abi()
    {
        Enum.TryParse(GetProperty("ro.product.cpu.abi").Replace("x86_64", "x86_x64").Replace('-', '_'), out AndroidAbi abi);
        return abi;
    }

    public bool Art() => SdkVersion() >= 21 || GetProperty("persist.sys.dalvik.vm.lib.2") == "libart.so"
        || GetProperty("persist.sys.dalvik.vm.lib") == "libart.so";

    public string GetDeviceImei() => string.Concat(Regex.Matches(Shell("service call iphonesubinfo 1"), "'(.*)'")
        .Cast<Match>().SelectMany(x => x.Groups[1].Value.Where(char.IsDigit)));

    public void InistallApk(string apkPath, bool reinstall = false)
    {
        var result = Run($"install {(reinstall ? "-r " : "")}{Quote(apkPath)}").Result;
        var text = Text(result);
        if (result.Outputs.Contains("Success")) return;
        throw Log(text.Contains("INSTALL_FAILED_OLDER_SDK") ? new InstallVersionNotSupportException(text) : (Exception)new AdbCommandExecException(text));
    }

    public bool UnInstallApk(string packageName) => Run("uninstall " + packageName).Result.Outputs.Contains("Success");

    public Dictionary<string, string> GetPackages() => Shell("pm list packages -f").Split('\n').Where(x => x.StartsWith("package:"))
        .ToDictionary(x => x.GetStartStr("=", true), x => x.Substring(8, x.LastIndexOf('=') - 8));

    public string GetPackagePath(string packageName) => Shell("pm path " + packageName).GetStartStr("package:");

    private string PackageValue(string packageName, string key) => Regex.Match(Shell("dumpsys package " + packageName), key + "(\\S*)").Groups[1].Value;

    public string GetPackageVersion(string packageNmae) => PackageValue(packageNmae, "versionName=");

    public string GetAppUid(string appName) => PackageValue(appName, "userId=");

    private void Am(string args)
    {
        var output = Shell("am " + args);
        if (output.Contains("Error")) throw Log(new AdbShellCommandException(output));
    }

    public void StartActivity(string activityName, bool isWait) => Am($"start {(isWait ? "-W " : "")}-n {activityName}");

    public void StartService(string service_name) => Am("startservice -n " + service_name);

    public void StopService(string service_name) => Am("stopservice -n " + service_name);

    public string GetTopViewProcessName()
    {
        var top = Regex.Match(Shell("dumpsys activity top"), "ACTIVITY .* pid=(\\d+)");
        return top.Success ? GetProcessNameByPid(top.Groups[1].Value.To<int>()) : null;
    }

    public void KillProcess(string packageName) => Shell("am force-stop " + packageName);

    private static string[] StatFields(string stat) => stat.GetStartStr(")", true).Trim().Split(' ');

    private static int StatTime(string stat)
    {
        var fields = StatFields(stat);
        return fields[11].To<int>() + fields[12].To<int>();
    }

    public IEnumerable<DeviceProcess> GetAndroidProcesses() =>
        Shell("for p in /proc/[0-9]*; do echo \"$(tr '\\0' '\\n' < $p/cmdline | head -n 1)\t$(cat $p/stat)\"; done 2>/dev/null")
        .Split('\n').Where(x => x.Contains(")")).ConvertTo(line =>
        {
            var stat = line.GetStartStr("\t");
            var fields = StatFields(stat);
            var name = line.GetEndStr("\t");
            Enum.TryParse(fields[0], out ProcessState state);
            return new DeviceProcess
            {
                ProcessId = stat.GetEndStr(" ").To<int>(),
                Name = name != "" ? name : stat.GetCenterStr("(", ")"),
                State = state,
                ParentProcessId = fields[1].To<int>(),
                VirtualSize = fields[20].To<ulong>(),
                ResidentSetSize = fields[21].To<int>(),
                WChan = fields[32].To<ulong>()
            };
        });

    public int GetPidByProcessName(string processName) => GetAndroidProcesses().Find(x => x.Name == processName)?.ProcessId ?? 0;

    public string GetProcessNameByPid(int pid) => Shell($"cat /proc/{pid}/cmdline").Split('\0')[0];

    public bool Is64Process(int pid) => Shell($"od -An -tu1 -j4 -N1 /proc/{pid}/exe").Trim() == "2";

    public void KillProcess(int pid) => Shell("kill -9 " + pid);

    public string DumpProcessStack(int pid) => Shell($"cat /proc/{pid}/task/*/stack");

    public bool IsHooked(int pid) => Shell($"grep TracerPid /proc/{pid}/status").GetStartStr(":").Trim() != "0";

    public List<AndroidCpuTime> GetCpuTime() => Shell("grep ^cpu /proc/stat").Split('\n').ConvertTo(line =>
    {
        var times = line.Subn().Split(' ').Skip(1).ConvertTo(x => x.To<int>());
        return new AndroidCpuTime { CpuTime = times.Sum(), IdleTime = times[3] + times[4] };
    });

    public int GetCpuTotalTime() => GetCpuTime()[0].CpuTime;

    public double GetCpuUsage(int interval = 500)
    {
        var first = GetCpuTime()[0];
        Thread.Sleep(interval);
        var second = GetCpuTime()[0];
        return 100 * (1 - (double)(second.IdleTime - first.IdleTime) / (second.CpuTime - first.CpuTime));
    }

    public int GetProcessCpuTime(int pid) => StatTime(Shell($"cat /proc/{pid}/stat"));

    public int GetThreadCpuTime(int pid, int tid) => StatTime(Shell($"cat /proc/{pid}/task/{tid}/stat"));

    private Dictionary<string, int> ThreadTimes(int pid) =>
        Shell($"cat /proc/{pid}/task/*/stat").Split('\n').ToDictionary(x => x.GetEndStr(" "), StatTime);

    public AndroidProcessCpu GetProcessCpu(int pid, int interval = 100)
    {
        var (total, process, threads) = (GetCpuTotalTime(), GetProcessCpuTime(pid), ThreadTimes(pid));
        Thread.Sleep(interval);
        double elapsed = GetCpuTotalTime() - total;
        var busiest = ThreadTimes(pid).Max(x => x.Value - (threads.TryGetValue(x.Key, out var time) ? time : 0));
        return new AndroidProcessCpu
        {
            ProcessTime = (100 * (GetProcessCpuTime(pid) - process) / elapsed).Floor(),
            ThreadTime = (100 * busiest / elapsed).Floor()
        };
    }

    public void WaitForCpuLow(int pid, int max_p_cpu = 20, int max_t_cpi = 10, int time_out = 10)
    {
        var end = DateTime.Now.AddSeconds(time_out);
        while (DateTime.Now < end)
        {
            var cpu = GetProcessCpu(pid);
            if (cpu.ProcessTime < max_p_cpu && cpu.ThreadTime < max_t_cpi) return;
        }
    }

    public bool IsAdbRoot() => Shell("id").Contains("uid=0");

    public RootState GetRootState()
    {
        try
        {
            return IsAdbRoot() ? RootState.AdbRoot : Shell("su -c id", false).Contains("uid=0") ? RootState.SuRoot
                : Shell("su 0 id", false).Contains("uid=0") ? RootState.Su2Root : RootState.NonRoot;
        }
        catch (AdbShellCommandException)
        {
            return RootState.Unknown;
        }
    }

    public bool IsRooted() => GetRootState() > RootState.NonRoot;

    public void Root() => Check("root");

    public void UnRoot() => Check("unroot");

    public bool Remount() => Run("remount").Result.Outputs.Any(x => x.Contains("remount succeeded"));

    public bool SetSystemWriteable()
    {
        if (!IsAdbRoot()) Root();
        return Remount();
    }

    public bool IsSelinuxOpened() => Shell("getenforce") == "Enforcing";

    public bool CloseSelinux()
    {
        Shell(AsRoot("setenforce 0"), false);
        return Shell("getenforce") == "Permissive";
    }

    public void Reboot() => Check("reboot");

    public void StartRunLogcat(Action<DeviceLogEntry> action, params string[] ids)
    {
        StopRunLogcat().Wait();
        var process = logcat = Process.Start(StartInfo("logcat -v threadtime" + ids.JoinString("", x => " -b " + x)));
        process.StandardInput.Close();
        logcatReader = Task.Run(() =>
        {
            uint id = 0;
            for (string line; (line = process.StandardOutput.ReadLine()) != null;)
            {
                var entry = Regex.Match(line, "^(\\S+ \\S+) +(\\d+) +(\\d+) \\w (.*?) *: (.*)|^-+ beginning of (\\w+)").Groups;
                if (entry[6].Success) id = (uint)Array.IndexOf(LogBuffers, entry[6].Value);
                else if (entry[0].Success) action(new DeviceLogEntry
                {
                    DateTime = DateTime.ParseExact(DateTime.Now.Year + "-" + entry[1], "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
                    ProcessId = entry[2].Value.To<int>(),
                    ThreadId = entry[3].Value.To<int>(),
                    Tag = entry[4].Value,
                    Message = entry[5].Value,
                    Id = id
                });
            }
        });
    }

    public async Task StopRunLogcat()
    {
        if (logcat == null) return;
        if (!logcat.HasExited) logcat.Kill();
        await logcatReader;
        logcat.Dispose();
        logcat = null;
    }

    public void ClearLogcat() => Check("logcat -c");

    private async Task<bool> InstallMin(string name)
    {
        await PushAsync(typeof(TomDevice).Assembly.GetManifestResourceStream("DalteTix.Min." + name), MinDir + name);
        return Exist(MinDir + name);
    }

    public Task<bool> InstallCommand() => InstallMin("command");

    public Task<bool> UnInstallCommand() => DeleteAsync(MinDir + "command");

    public Task<bool> InstallApiJson() => InstallMin("api.json");

    public Task<bool> UnInstallApiJson() => DeleteAsync(MinDir + "api.json");

    public async Task<bool> InstallHook(int pid)
    {
        await Task.Run(() => Shell(AsRoot($"{MinDir}command hook {pid}")));
        return IsHooked(pid);
    }

    public async Task<bool> Uninstall() => await UnInstallCommand() & await UnInstallApiJson();

    public Task<string> GetAppsCommandDex() => Task.Run(() => Shell(MinDir + "command version"));

    public Task<string> GetAppInfo(string package) => Task.Run(() => Shell($"{MinDir}command info {package}"));

    public Task<bool> Su() => Task.Run(() => su = Shell("su -c id", false).Contains("uid=0"));

    public void UnSu() => su = false;
}
