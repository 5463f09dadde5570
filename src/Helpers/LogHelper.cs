/*
 * Writes a text log through Serilog into the roaming AppData VellaTra folder, starting a new file
 * each day. InitLogging must run before any Log method, because _log is null until then.
 * LogError(Exception) records only the message of the exception and of its first inner exception,
 * not the stack trace.
 */
using System;
using System.IO;
using Serilog;
using Serilog.Events;
using Serilog.Settings.AppSettings;

namespace VellaTra.Helpers
{
    public static class LogHelper
    {
        private static Serilog.Core.Logger _log;
        public static string LogPath { get; set; }

        public static void InitLogging()
        {
            LogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VellaTra");
            if (!Directory.Exists(LogPath))
                Directory.CreateDirectory(LogPath);

            // Verbose is the lowest level, so every message is written. The daily roll puts the
            // date into the file name after "log-".
            _log = new LoggerConfiguration()
                .WriteTo.File(Path.Combine(LogPath, "log-.txt"), LogEventLevel.Verbose, "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", rollingInterval: RollingInterval.Day)
                .CreateLogger();
        }
        public static void LogInfo(string str)
        {
            _log.Information(str);
        }
        public static void LogWarn(string str)
        {
            _log.Warning(str);
        }
        
        public static void LogError(string str)
        {
            _log.Error(str);
        }
        public static void LogError(Exception ex)
        {
            _log.Error("Error Exception " + ex.Message);
            if (ex.InnerException != null)
                _log.Error("Inner Exception " + ex.InnerException.Message);
        }
    }
}
