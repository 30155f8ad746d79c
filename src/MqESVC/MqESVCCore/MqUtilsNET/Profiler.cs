/*
 * Times named steps and the whole run, writing each figure to the event log at Profiler level.
 */
using System;

namespace MqUtilsNET
{
    public class Profiler
    {
        private DateTime created = DateTime.Now;
        private DateTime started;
        private string name;

        public void Start(string name)
        {
            // A new Start replaces the previous name and start time, so steps cannot nest.
            this.name = name;
            started = DateTime.Now;
        }

        public void Stop()
        {
            Message(name + ": " + (DateTime.Now - started).TotalMilliseconds + " ms");
        }

        public void Message(string text)
        {
            MqEventLog.LogInformation(text, MqEventLog.EventLogLevel.Profiler);
        }

        public void Finish()
        {
            // Measured from construction, so it covers every step and the gaps between them.
            Message("Total: " + (DateTime.Now - created).TotalMilliseconds + " ms");
        }
    }
}
