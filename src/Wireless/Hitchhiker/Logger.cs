using System;
using System.IO;

namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
    /// <summary>
    /// Appends time-stamped lines to Hitchhiker.log under GlobalSettings.BasePath. Callers on
    /// timer and socket threads write one line at a time.
    /// </summary>
    public sealed class Logger
    {
        private Logger()
        {
        }

        private static readonly object _lock = new object();

        public static void WriteLine(string format, params object[] args)
        {
            lock (_lock)
            {
                Directory.CreateDirectory(GlobalSettings.BasePath);
                using (StreamWriter writer = File.AppendText(Path.Combine(GlobalSettings.BasePath, "Hitchhiker.log")))
                {
                    writer.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1}", DateTime.Now, string.Format(format, args));
                }
            }
        }
    }
}
