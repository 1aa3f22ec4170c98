using CRSL.Helper.Artifacts;
using Serilog;
using Serilog.Events;

namespace CRSL.Helper
{
    public static class SerilogHelper
    {
        /// <summary>
        /// Writes the message through the Serilog logger at the level that matches the log type.
        /// </summary>
        public static void LogSerilogData(SerilogLogTypes logType, string message)
        {
            var level = logType switch
            {
                SerilogLogTypes.Warning => LogEventLevel.Warning,
                SerilogLogTypes.Error => LogEventLevel.Error,
                SerilogLogTypes.Debug => LogEventLevel.Debug,
                _ => LogEventLevel.Information
            };
            Log.Write(level, "{Message:l}", message);
        }
    }
}
