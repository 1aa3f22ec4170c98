/*
 * Echoes each message to the console and appends it, timestamped, to UpdaterLog.txt in the
 * executable's base directory.
 */
using System;
using System.IO;

namespace CRSLUpdater.Helpers
{
    public static class Logger
    {
        private static readonly string logFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdaterLog.txt");

        public static void Log(string message)
        {
            Console.WriteLine(message);
            // Local time at second precision; each call adds exactly one line.
            File.AppendAllText(logFile, $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {message}{Environment.NewLine}");
        }
    }
}
