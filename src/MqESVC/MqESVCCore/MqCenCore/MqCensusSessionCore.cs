/*
 * Opens a census file for a named user, then hands out views built over that one loaded document:
 * settings managers and project handles. OpenTrustedSession must succeed before Settings or
 * Projects is read, because Settings wraps the stored census and Projects also needs the stored
 * folder. CloseSession drops the census again.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace MqCenCore
{
    // A census session: the census file lists the users, the settings and the projects.
    public class MqCensusSessionCore
    {
        private XmlDocument census;
        private string folder;

        // The key is not checked: the service is trusted through its logon file.
        public bool OpenTrustedSession(string user, string sessionFile, string key)
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(sessionFile);
            // The session opens only if some user element's name equals the given user exactly,
            // case included.
            foreach (XmlElement element in xml.SelectNodes("/census/user"))
            {
                if (element.GetAttribute("name") == user)
                {
                    census = xml;
                    folder = Path.GetDirectoryName(sessionFile);
                    return true;
                }
            }
            // On refusal neither field is touched, so an earlier open session stays in place.
            return false;
        }

        public ConfigurationItemManager Settings
        {
            get { return new ConfigurationItemManager(census); }
        }

        public List<VNProject> Projects
        {
            get
            {
                List<VNProject> projects = new List<VNProject>();
                // Each read builds new, unopened project handles; a file attribute such as
                // desk.xml resolves to the folder that holds the census file.
                foreach (XmlElement element in census.SelectNodes("/census/project"))
                    projects.Add(new VNProject(this, element.GetAttribute("name"), Path.Combine(folder, element.GetAttribute("file"))));
                return projects;
            }
        }

        public void CloseSession()
        {
            census = null;
        }
    }
}
