using DalteTix.Enums;
using System;
using System.Collections.Generic;

namespace DalteTix.Entrys
{
    /// <summary>
    /// 设备数据库
    /// </summary>
    public class DeviceData
    {
        /// <summary>
        /// 设备SN
        /// </summary>
        public string Serial { get; set; }
        /// <summary>
        /// Filled from the bridge's device listing; Message is only meaningful when this is
        /// Unauthorized.
        /// </summary>
        public DeviceState State { get; set; }
        /// <summary>
        /// 模型
        /// </summary>
        public string Model { get; set; }
        /// <summary>
        /// 产品名称
        /// </summary>
        public string Product{ get; set; }
        /// <summary>
        /// 设备名称
        /// </summary>
        public string Name { get; set; }
        public string Features { get; set; }
        /// <summary>
        /// USB
        /// </summary>
        public string Usb { get; set; }
        public string TransportId { get; set; }
        /// <summary>
        /// 消息，当设备处于未授权时返回消息内容
        /// </summary>
        public string Message { get; set; }

        public string Brand { get; set; }
    }

    /// <summary>
    /// 日志数据实体类
    /// </summary>
    public class DeviceLogEntry
    {
        /// <summary>Tag.</summary>
        public string Tag { get; set; }
        /// <summary>Message.</summary>
        public string Message { get; set; }
        /// <summary>Date and time.</summary>
        public DateTimeOffset DateTime { get; set; }
        /// <summary>Process id.</summary>
        public int ProcessId { get; set; }
        /// <summary>Thread id.</summary>
        public int ThreadId { get; set; }
        /// <summary>Recordreceived data type id.</summary>
        public uint Id { get; set; }
    }

    public class DeviceProcess
    {
        public int ProcessId { get; set; }
        public int ParentProcessId { get; set; }
        public ulong VirtualSize { get; set; }
        public int ResidentSetSize { get; set; }
        public ulong WChan { get; set; }
        public string Name { get; set; }
        public ProcessState State { get; set; }
    }

    /// <summary>
    /// Collects shell output line by line; Flush marks the output complete and pushes the joined
    /// text to the callback once.
    /// </summary>
    public class TomShellReceiver
    {
        public bool ParsesErrors { get; set; }
        public bool IsOutputOk { get; private set; }
        public string Result
        {
            get
            {
                // Each added line carries a trailing "\n", so only the last one is dropped; "a"
                // and "b" give "a\nb".
                if (!Content.EndsWith("\n")) return Content;
                return Content.Substring(0,Content.Length - 1);
            }
        }
        public Action<string> OutputDataAction { get; set; }

        private string Content = "";

        public TomShellReceiver(Action<string> action)
        {
            this.OutputDataAction = action;
        }

        public TomShellReceiver()
        {

        }

        public void AddOutput(string line)
        {
            // String concatenation per line; large outputs grow quadratically in copying cost.
            Content += (line + "\n");
        }

        public void Flush()
        {
            // Set before invoking the callback so the handler already sees completed output.
            this.IsOutputOk = true;
            this.OutputDataAction?.Invoke(this.Result);
        }
    }

    /// <summary>
    /// Standard output and error lines kept apart so callers can decide failure from Errors.
    /// </summary>
    public class AdbCommandResult
    {
        public AdbCommandResult() { }
        public List<string> Outputs = new List<string>();
        public List<string> Errors = new List<string>();
    }
}
