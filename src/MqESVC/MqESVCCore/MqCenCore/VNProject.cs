using System;
using System.Xml;

namespace MqCenCore
{
    // A project file: its root lists the features, and holds the SLAs, the issues and the queued actions.
    public class VNProject
    {
        public enum ProjectFeature { SLAEscalation }

        public readonly string Name;
        public readonly MqCensusSessionCore Session;
        private string fileName;

        // The loaded project, for the rules
        public XmlDocument Document { get; private set; }

        public VNProject(MqCensusSessionCore session, string name, string fileName)
        {
            Session = session;
            Name = name;
            this.fileName = fileName;
        }

        /// <summary>
        /// Document is null until Open. SupportsFeature and Close both need it.
        /// </summary>
        public void Open()
        {
            Document = new XmlDocument();
            Document.Load(fileName);
        }

        public void Close()
        {
            // Saves Document over the project file, so every change made since Open is kept.
            Document.Save(fileName);
        }

        public bool SupportsFeature(ProjectFeature feature)
        {
            // Features are space-separated and matched whole and case-sensitively. A missing
            // attribute matches nothing.
            return Array.IndexOf(Document.DocumentElement.GetAttribute("features").Split(' '), feature.ToString()) >= 0;
        }
    }
}
