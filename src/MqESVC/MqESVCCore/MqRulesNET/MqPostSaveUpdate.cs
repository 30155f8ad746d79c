/*
 * Stamps each open issue of a loaded project with an age attribute. The SLA escalation parses that
 * attribute, so this pass has to run before it.
 */
using System;
using System.Globalization;
using System.Xml;

using MqCenCore;

namespace MqRulesNET
{
    public class MqPostSaveUpdate
    {
        public enum CenPostSaveUpdateType { Evaluator }

        private VNProject project;

        public MqPostSaveUpdate(MqCensusSessionCore session, VNProject project)
        {
            this.project = project;
        }

        // The evaluator's pass ages each open issue in whole minutes since it was opened.
        public void DoPostSaveUpdate(CenPostSaveUpdateType type)
        {
            foreach (XmlElement issue in project.Document.SelectNodes("/project/issue[not(@closed)]"))
            {
                TimeSpan age = DateTime.Now - DateTime.Parse(issue.GetAttribute("opened"), CultureInfo.InvariantCulture);
                // The cast truncates, so an issue opened 45.8 minutes ago gets age "45"; the
                // opened text carries no offset and is compared with the local clock.
                issue.SetAttribute("age", ((int)age.TotalMinutes).ToString());
            }
        }
    }
}
