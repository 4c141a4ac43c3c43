using xyxandwxx.LobLib;

namespace DalteTix
{
    /// <summary>
    /// Static facade over one shared file logger, so every caller in the process writes to the same
    /// "DeviceLog" file.
    /// </summary>
    public static class DeviceLog
    {
        public static LogInfo LogControl = new LogInfo()
        {
            FileName = "DeviceLog"
        };

        public static void Log(params object[] ps)
        {
            LogControl.log(ps);
        }

        public static void Error(params object[] ps)
        {
            LogControl.erro(ps);
        }

        /// <summary>
        /// Extension on any object, so an expression can be logged inline; the object goes through
        /// as a single params element.
        /// </summary>
        public static void ToDeviceLog(this object obj)
        {
            DeviceLog.Log(obj);
        }

        public static void ToDeviceErrorLog(this object obj)
        {
            DeviceLog.Error(obj);
        }

    }

}
