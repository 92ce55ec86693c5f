// Stand-in for the host program's framework: its file logger, which appends one line a message
// to a log file in the folder given at its start.
using System;
using System.IO;

namespace Agilent.InstrDiag.Common
{
    public enum LogCategory
    {
        Ctrl
    }

    public enum LogLevel
    {
        Error
    }

    public static class FileLogger
    {
        private static readonly object sync = new object();
        private static string logFile;

        /// <summary>Starts logging to InstrDiag.log in the given folder.</summary>
        public static void Create(string folder)
        {
            lock (sync)
            {
                Directory.CreateDirectory(folder);
                logFile = Path.Combine(folder, "InstrDiag.log");
            }
        }

        /// <summary>Appends a message; before Create it goes to the trace output.</summary>
        public static void Write(LogCategory category, LogLevel level, string message)
        {
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + category + "\t" + level + "\t" + message;
            lock (sync)
            {
                if (logFile == null)
                    System.Diagnostics.Trace.WriteLine(line);
                else
                    File.AppendAllText(logFile, line + Environment.NewLine);
            }
        }
    }
}
