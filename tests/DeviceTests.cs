using DalteTix;
using DalteTix.Entrys;
using DalteTix.Enums;
using DalteTix.Exceptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using static Xunit.Assert;

public class DeviceTests
{
    private const string App = "com.tom.app", Dir = "/data/local/tmp/tests/";
    private readonly TomDevice device = new TomDevice("127.0.0.1:" + (Environment.GetEnvironmentVariable("DEVICE_PORT") ?? "6555"));

    private string Sh(string command) => device.ShellAsync(command).Result.Result;

    private int Background(string command) => int.Parse(Sh(command + " > /dev/null 2>&1 & echo $!"));

    private static string Apk(string package, int minSdk = 21)
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(dir + "/AndroidManifest.xml", $"<manifest package=\"{package}\" android:versionName=\"1.2\"><uses-sdk android:minSdkVersion=\"{minSdk}\"/>");
        ZipFile.CreateFromDirectory(dir, dir + ".apk");
        return dir + ".apk";
    }

    [Fact]
    public async Task CommandsAndShell()
    {
        Equal(new[] { "hi" }, (await device.CommandAsync("shell echo hi")).Outputs);
        var receiver = await device.ShellAsync("echo a; echo b", isAutoClose: true);
        Equal(("a\nb", true), (receiver.Result, receiver.IsOutputOk));
        Equal("bad", (await ThrowsAsync<AdbShellCommandException>(() => device.ShellAsync("echo bad >&2; exit 2"))).Message);
        Equal("out", (await device.ShellAsync("echo out; exit 3", false)).Result);
    }

    [Fact]
    public void BridgeServerDevicesAndProperties()
    {
        Equal((true, new Version(1, 0, 41)), (device.IsServerRunning(), device.ServerVersion()));
        device.ReStartServer();
        SpinWait.SpinUntil(() => device.IsConnected, 5000);
        var data = device.TomDeviceData;
        Equal((DeviceState.Online, "Tom_Phone", "DalteTix"), (data.State, data.Model, data.Brand));
        Equal(DeviceState.Offline, new TomDevice("no-such").GetState());
        Equal(("Tom_Phone", "DalteTix", 29, new Version(10, 0)), (device.Model(), device.Brand(), device.SdkVersion(), device.SystemVersion()));
        Equal((AndroidAbi.x86_x64, true, "359881234567897"), (device.Abi(), device.Art(), device.GetDeviceImei()));
    }

    [Fact]
    public async Task Files()
    {
        var local = Path.GetTempFileName();
        File.WriteAllBytes(local, Enumerable.Range(0, 200000).Select(x => (byte)x).ToArray());
        device.Mkdir(Dir + "a");
        True(await device.PushAsync(local, Dir + "a/file") && await device.PullAsync(local + ".back", Dir + "a/file"));
        Equal(File.ReadAllBytes(local), File.ReadAllBytes(local + ".back"));
        await device.PushAsync(new MemoryStream(new byte[] { 104, 105, 10 }), Dir + "text");
        Equal(("hi", 3L), (device.CatFile(Dir + "text"), (await device.PullAsync(Dir + "text")).Length));
        device.Copy(Dir + "a", Dir + "b");
        device.Move(Dir + "b/file", Dir + "moved");
        device.Chmod(Dir + "moved", 640);
        Equal(("777\n640", false), (Sh($"stat -c %a {Dir}text {Dir}moved"), device.Exist(Dir + "b/file")));
        True(await device.DeleteAsync(Dir) && !device.Exist(Dir));
    }

    [Fact]
    public void PackagesAndActivities()
    {
        device.UnInstallApk(App);
        device.InistallApk(Apk(App));
        Equal((device.GetPackages()[App], "1.2"), (device.GetPackagePath(App), device.GetPackageVersion(App)));
        StartsWith("100", device.GetAppUid(App));
        Throws<AdbCommandExecException>(() => device.InistallApk(Apk(App)));
        Throws<InstallVersionNotSupportException>(() => device.InistallApk(Apk("com.tom.new", 99)));
        device.StartActivity(App + "/.Main", true);
        device.StartService(App + "/.Service");
        device.StopService(App + "/.Service");
        Equal((App, App), (device.GetTopViewProcessName(), device.GetProcessNameByPid(device.GetPidByProcessName(App))));
        Throws<AdbShellCommandException>(() => device.StartActivity("com.tom.none/.Main", false));
        device.KillProcess(App);
        Equal(0, device.GetPidByProcessName(App));
        True(device.UnInstallApk(App) && !device.GetPackages().ContainsKey(App));
    }

    [Fact]
    public void Processes()
    {
        var parent = Background("sh -c 'sleep 60 & wait'");
        SpinWait.SpinUntil(() => device.GetAndroidProcesses().Any(x => x.ParentProcessId == parent), 5000);
        var pid = device.GetAndroidProcesses().Single(x => x.ParentProcessId == parent && x.Name == "sleep" && x.State == ProcessState.S).ProcessId;
        Equal((true, false), (device.Is64Process(pid), device.IsHooked(pid)));
        Contains("[<", device.DumpProcessStack(pid));
        device.KillProcess(pid);
        True(SpinWait.SpinUntil(() => !device.Exist("/proc/" + pid), 5000));
    }

    [Fact]
    public void Cpu()
    {
        var (total, usage) = (device.GetCpuTotalTime(), device.GetCpuUsage(200));
        True(device.GetCpuTime()[0].CpuTime > total && usage >= 0 && usage <= 100);
        var (busy, idle) = (Background("timeout 20 sh -c 'while :; do :; done'"), Background("sleep 20"));
        busy = int.Parse(Sh($"pgrep -P {busy}"));
        var cpu = device.GetProcessCpu(busy, 300);
        True(cpu.ProcessTime > device.GetProcessCpu(idle, 300).ProcessTime && cpu.ThreadTime > 0 && device.GetThreadCpuTime(busy, busy) > 0);
        var start = DateTime.Now;
        device.WaitForCpuLow(idle, time_out: 5);
        device.WaitForCpuLow(busy, time_out: 2);
        InRange((DateTime.Now - start).TotalSeconds, 2, 4);
    }

    [Fact]
    public void RootAndSystem()
    {
        device.UnRoot();
        Equal((false, RootState.SuRoot, true, false), (device.IsAdbRoot(), device.GetRootState(), device.IsRooted(), device.Remount()));
        Sh("su -c 'setenforce 1'");
        True(device.IsSelinuxOpened() && device.CloseSelinux() && !device.IsSelinuxOpened() && device.SetSystemWriteable());
        Equal(RootState.AdbRoot, device.GetRootState());
        device.Reboot();
        True(device.IsConnected && !device.IsAdbRoot());
    }

    [Fact]
    public async Task Logcat()
    {
        device.ClearLogcat();
        var entries = new List<DeviceLogEntry>();
        device.StartRunLogcat(entries.Add);
        var pid = int.Parse(Sh("echo $$; exec log -t DalteTix one"));
        Sh("log -t DalteTix two");
        SpinWait.SpinUntil(() => entries.Count == 2, 5000);
        await device.StopRunLogcat();
        Sh("log -t DalteTix three");
        Thread.Sleep(300);
        Equal(new[] { "one", "two" }, entries.Select(x => x.Message));
        Equal(("DalteTix", pid, 0u, DateTime.Today), (entries[0].Tag, entries[0].ProcessId, entries[0].Id, entries[0].DateTime.Date));
        device.ClearLogcat();
        Empty((await device.CommandAsync("logcat -d")).Outputs);
    }

    [Fact]
    public async Task MinHelper()
    {
        True(await device.InstallCommand() && await device.InstallApiJson() && device.IsGloabFramework);
        device.InistallApk(Apk(App), true);
        Equal("1.0", await device.GetAppsCommandDex());
        Contains("versionName=1.2", await device.GetAppInfo(App));
        True(await device.InstallHook(Background("sleep 20")) && await device.Uninstall() && !device.IsGloabFramework);
        device.UnRoot();
        True(await device.Su());
        Contains("uid=0", Sh("id"));
        device.UnSu();
        Contains("uid=2000", Sh("id"));
    }
}
