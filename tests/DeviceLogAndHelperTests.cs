using DalteTix;
using DalteTix.Entrys;
using DalteTix.Enums;
using DalteTix.Expends;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;
using static Xunit.Assert;

public class DeviceLogAndHelperTests
{
    [Fact]
    public void DeviceLogAndConversions()
    {
        DeviceLog.Log("info", 1);
        DeviceLog.Error("error", 2);
        "inline info".ToDeviceLog();
        "inline error".ToDeviceErrorLog();
        Equal((DeviceState.Online, DeviceState.Online), ("Online".To<DeviceState>(), 2.To<DeviceState>()));
        Throws<FormatException>(() => "x1".To<int>());
        var text = File.ReadAllText("DeviceLog.log");
        All(new[] { "INFO info 1", "ERROR error 2", "INFO inline info", "ERROR inline error", "ERROR 转换错误 : x1" }, x => Contains(x, text));
        var data = new { Serial = "s1", State = "Unauthorized" }.LowCopy(() => new DeviceData());
        Equal(("s1", DeviceState.Unauthorized), (data.Serial, data.State));
    }

    [Fact]
    public void StringCollectionAndNumberHelpers()
    {
        Equal(("a-1", "1,2", "xy"), ("{0}-{1}".Format("a", 1), new[] { 1, 2 }.JoinString(",", x => x.ToString()), "]a[xy]".GetCenterStr("[", "]")));
        Equal(("b=c", "c", "a", "a b c"), ("a=b=c".GetStartStr("="), "a=b=c".GetStartStr("=", true), "a=b".GetEndStr("="), "a \t b\n\nc".Subn()));
        var list = new List<int> { 1 };
        list.AppendRange(new[] { 2, 3 });
        Equal(new List<string> { "1", "2", "3" }, list.ConvertTo(x => x.ToString()));
        Equal((2, null, 2, 1, "{\"A\":1}"), (list.Find(x => x > 1), new[] { "a" }.Find(x => x == "b"), 1.2.Ceil(), 1.8.Floor(), new { A = 1 }.ToJson()));
    }

    [Fact]
    public void ShellReceiverJoinsLinesAndFlushesOnce()
    {
        var calls = new List<string>();
        var receiver = new TomShellReceiver(calls.Add);
        Array.ForEach(new[] { "a", "", "b" }, receiver.AddOutput);
        Equal(("a\n\nb", false), (receiver.Result, receiver.IsOutputOk));
        receiver.Flush();
        Equal((true, "a\n\nb"), (receiver.IsOutputOk, Single(calls)));
    }
}
