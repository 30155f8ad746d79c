/*
 * Wraps one sla element of a project and turns its rule steps into action elements queued at the
 * project root for the open issues bound to it. SetEvaluatorEngine must be called and each issue's
 * age stamped first, because both are read here. ExecutableActions applies the queue later.
 */
using System.Xml;

using MqCenCore;
using MqUtilsNET;

namespace MqRulesNET
{
    // An SLA: its rules are the escalation steps, in order.
    public class MqSLA
    {
        private XmlElement element;
        /// <summary>
        /// Must be set through SetEvaluatorEngine before ProcessEscalationRules runs.
        /// </summary>
        private IMqServiceThread engine;

        public MqSLA(XmlElement element)
        {
            this.element = element;
        }

        public string Name
        {
            get { return element.GetAttribute("name"); }
        }

        public bool IsActive()
        {
            // Only the exact text "true" counts; "True" or a missing attribute is inactive.
            return element.GetAttribute("active") == "true";
        }

        public void SetEvaluatorEngine(IMqServiceThread engine)
        {
            this.engine = engine;
        }

        // Queues each step that an open issue of this SLA has reached; its "escalated" counts the steps queued.
        public void ProcessEscalationRules(MqCensusSessionCore session, VNProject project)
        {
            XmlNodeList rules = element.SelectNodes("rule");
            string xpath = "/project/issue[@sla='" + element.GetAttribute("id") + "' and not(@closed)]";
            foreach (XmlElement issue in project.Document.SelectNodes(xpath))
            {
                // A stop between issues leaves later issues for another pass, and each issue's
                // progress is already recorded.
                if (!engine.Running)
                    break;

                int age = int.Parse(issue.GetAttribute("age"));
                int step = issue.HasAttribute("escalated") ? int.Parse(issue.GetAttribute("escalated")) : 0;
                // Resumes after the steps already queued and stops at the first step not yet
                // reached. With steps at 10, 30 and 600 minutes and age 45, two steps are queued,
                // escalated becomes 2, and a later pass at that age queues nothing.
                for (; step < rules.Count; step++)
                {
                    XmlElement rule = (XmlElement)rules[step];
                    if (int.Parse(rule.GetAttribute("minutes")) > age)
                        break;

                    XmlElement action = project.Document.CreateElement("action");
                    action.SetAttribute("issue", issue.GetAttribute("id"));
                    action.SetAttribute("field", rule.GetAttribute("field"));
                    action.SetAttribute("value", rule.GetAttribute("value"));
                    project.Document.DocumentElement.AppendChild(action);
                    issue.SetAttribute("escalated", (step + 1).ToString());
                }
            }
        }
    }
}
