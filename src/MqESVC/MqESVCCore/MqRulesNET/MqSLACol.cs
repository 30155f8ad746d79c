/*
 * Indexes a loaded project's sla elements by numeric id; Load must run after the project is
 * opened.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using MqCenCore;

namespace MqRulesNET
{
    // The SLAs of a project, by their id
    public class MqSLACol
    {
        private VNProject project;
        private Dictionary<int, MqSLA> slas = new Dictionary<int, MqSLA>();

        public MqSLACol(MqCensusSessionCore session, VNProject project)
        {
            this.project = project;
        }

        public void Load()
        {
            foreach (XmlElement element in project.Document.SelectNodes("/project/sla"))
                slas[int.Parse(element.GetAttribute("id"))] = new MqSLA(element);
        }

        public Array Keys()
        {
            return new List<int>(slas.Keys).ToArray();
        }

        public MqSLA Get(int id)
        {
            MqSLA sla;
            // An unknown id yields null rather than an exception.
            slas.TryGetValue(id, out sla);
            return sla;
        }
    }
}
