using System;

namespace MqUtilsNET
{
    // The event log of this service is standard output and standard error.
    public static class MqEventLog
    {
        public enum EventLogLevel { Profiler }

        public static void LogInformation(string message, EventLogLevel level)
        {
            // Format "s" gives sortable local time, so lines sort by when they were written.
            Console.Out.WriteLine(DateTime.Now.ToString("s") + " " + level + ": " + message);
        }

        /// <summary>
        /// Returns its argument so a caller can log and throw in one statement.
        /// </summary>
        public static Exception LogError(Exception ex)
        {
            Console.Error.WriteLine(DateTime.Now.ToString("s") + " Error: " + ex);
            return ex;
        }
    }
}
