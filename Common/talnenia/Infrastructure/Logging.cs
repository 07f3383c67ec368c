/*
 * Appends timestamped lines to one shared log file, only while the controller's debug switch is
 * on. Both other overloads end in the first, so the switch and lock cover every entry; telemetry
 * is sent even when logging is off.
 */
using System;
using System.IO;
using Microsoft.Practices.Prism.Logging;
using talnenia.Common;

namespace talnenia.Infrastructure
{
    /// <summary>
    /// Writes to the product's log file, AppDataFolder\Logs\talnenia.log, and only while
    /// Controller.IsDebugLog is on.
    /// </summary>
    public static class Logging
    {
        /// <summary>
        /// Keeps threads of this process from interleaving their appends.
        /// </summary>
        private static readonly object FileLock = new object();

        public static string LogFile => Path.Combine(TalneniaFolderPaths.AppDataFolder, "Logs", "talnenia.log");

        public static void Log(string message, Category category, Priority priority)
        {
            if (!Controller.Controller.IsDebugLog)
            {
                return;
            }
            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{category}] [{priority}] {message}{Environment.NewLine}";
            try
            {
                lock (FileLock)
                {
                    // Creates the Logs folder on first use; this is harmless when it already
                    // exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                    File.AppendAllText(LogFile, line);
                }
            }
            catch (Exception)
            {
                // Logging never stops the work it reports on.
            }
        }

        public static void Log(Exception exception, Category category, Priority priority)
        {
            // A null exception still writes a line, with an empty message.
            Log(exception?.ToString(), category, priority);
        }

        /// <summary>With sendToTelemetry the exception also goes to the telemetry service.</summary>
        public static void Log(string message, Exception exception, Category category, Priority priority, bool sendToTelemetry)
        {
            // The exception's text follows the message with no separator; a null exception adds
            // nothing.
            Log(message + exception, category, priority);
            if (sendToTelemetry && exception != null)
            {
                Telemetry.Active.TrackException(exception);
            }
        }
    }
}
