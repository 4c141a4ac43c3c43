// Stand-in for the makers' logging library xyxandwxx.LobLib, which no registry serves: only the
// members DalteTix calls. Each call appends one dated line, with its level, to <FileName>.log.
using System;
using System.IO;

namespace xyxandwxx.LobLib
{
    public class LogInfo
    {
        public string FileName { get; set; }

        public void log(params object[] ps) => Write("INFO", ps);

        public void erro(params object[] ps) => Write("ERROR", ps);

        private void Write(string level, object[] ps)
        {
            lock (this) File.AppendAllText(FileName + ".log", $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {string.Join(" ", ps)}\n");
        }
    }
}
