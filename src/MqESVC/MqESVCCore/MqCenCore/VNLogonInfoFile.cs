using System;
using System.IO;
using System.Xml;

using MqEvaluatorCore;
using MqUtilsNET;

namespace MqCenCore
{
    // The service's logon file: an ADO rowset whose row holds the user and the census file in hex.
    public class VNLogonInfoFile
    {
        public readonly string User;
        public readonly string CenSessionFile;

        public VNLogonInfoFile(string fileName)
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(fileName);
            // The row is in the rowset namespace, so its prefix must be bound before the XPath can
            // match.
            XmlNamespaceManager ns = new XmlNamespaceManager(xml.NameTable);
            ns.AddNamespace(Constants.zNameSpace, Constants.zNameSpaceValue);
            XmlNode node = xml.SelectSingleNode(Constants.xpathSessionData, ns);
            if (node == null)
                throw new MqException("Missing data or bad format in file " + fileName, null);

            // Both values are hex of UTF-8 bytes. A value that is not even-length hex throws
            // FormatException.
            User = MqHexDecode.Decode(node.Attributes[Constants.zUserName].InnerText);
            CenSessionFile = MqHexDecode.Decode(node.Attributes[Constants.xSessionInfo].InnerText);
        }

        // Without a Common Files folder (as on Linux) the path is relative to the working directory.
        public static string GetServiceLogonInfoFile()
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86);
            // An empty path means the platform has no such folder. The plain Common Files folder
            // is tried next, and may be empty too.
            if (folder == "")
                folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            return Path.Combine(Path.Combine(folder, Constants.PelsaVikService), Constants.CenServiceFile);
        }
    }
}
