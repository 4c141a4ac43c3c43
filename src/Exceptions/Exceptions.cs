using System;

namespace DalteTix.Exceptions
{
    /// <summary>
    /// adb命令执行异常
    /// </summary>
    public class AdbCommandExecException : Exception
    {
        public AdbCommandExecException(string message) : base(message) { }
    }
    /// <summary>
    /// shell命令异常
    /// </summary>
    public class AdbShellCommandException : Exception
    {
        public AdbShellCommandException(string message) : base(message) { }
    }
    /// <summary>
    /// Thrown when an install is not supported for the device's version.
    /// </summary>
    public class InstallVersionNotSupportException : Exception
    {
        public InstallVersionNotSupportException(string message) : base(message) { }
    }
}
