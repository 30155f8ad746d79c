/*
 * Applies the action elements queued at the project root to their issues, one at a time in
 * document order. Only the loaded document in memory changes; the project's Close writes it out.
 */
using System.Xml;

using MqCenCore;
using MqUtilsNET;

namespace MqRulesNET
{
    public class ExecutableActions
    {
        public ExecutableActions(MqCensusSessionCore session)
        {
        }

        // Each queued action sets its field on its issue and leaves the queue.
        public void ExecuteActionsInQueue(VNProject project)
        {
            XmlElement action;
            // The first remaining action is always taken, so actions apply in queue order: with
            // high and then urgent queued for one issue, the issue ends on urgent.
            while ((action = (XmlElement)project.Document.SelectSingleNode("/project/action")) != null)
            {
                string issue = action.GetAttribute("issue");
                string field = action.GetAttribute("field");
                string value = action.GetAttribute("value");
                XmlElement element = (XmlElement)project.Document.SelectSingleNode("/project/issue[@id='" + issue + "']");
                element.SetAttribute(field, value);
                MqEventLog.LogInformation("Issue " + issue + ": " + field + " set to " + value, MqEventLog.EventLogLevel.Profiler);
                // Removing the applied action is what moves the loop on; without it the same
                // action would be found forever.
                project.Document.DocumentElement.RemoveChild(action);
            }
        }
    }
}
