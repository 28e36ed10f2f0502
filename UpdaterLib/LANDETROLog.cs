/*
 * The programs' logger: each call appends one time-stamped line with its level to a log file in
 * the install folder, named after the running program (DLibSvc.log, updater.log), so that the
 * service's and the updater's writes never collide.
 */
using System;
using System.IO;
using System.Reflection;

namespace UpdaterLib
{
    public static class LANDETROLog
    {
        private static readonly object writeLock = new object();
        private static readonly string logFilePath = Path.Combine(Configuration.HomeFolder,
            (Assembly.GetEntryAssembly() ?? typeof(LANDETROLog).Assembly).GetName().Name + ".log");

        public static void LogInfo(string format, params object[] args)
        {
            Write("INFO", format, args);
        }

        public static void LogWarning(string format, params object[] args)
        {
            Write("WARNING", format, args);
        }

        public static void LogError(string format, params object[] args)
        {
            Write("ERROR", format, args);
        }

        private static void Write(string level, string format, object[] args)
        {
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level, string.Format(format, args), Environment.NewLine);
            lock (writeLock)
            {
                File.AppendAllText(logFilePath, line);
            }
        }
    }
}
