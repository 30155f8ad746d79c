/*
 * Builds the fixture for every test in a new temp folder: a logon file with the user and census
 * path in hex, the census, and two project files. The census path in the logon file is absolute,
 * and project files are named relative to it, so the fixture works wherever the folder is created.
 */
using System;
using System.IO;
using System.Text;

namespace MqESVC.Tests
{
    // A new folder with the logon file of a user, a census file and two projects whose issues were opened 45 minutes ago.
    public static class TestFolder
    {
        public static string Make(string user, string setting)
        {
            string folder = Directory.CreateTempSubdirectory().FullName;
            string census = Path.Combine(folder, "census.xml");
            // Written in the sortable s format so that DateTime.Parse reads it back and the
            // post-save update computes an age of 45.
            string opened = DateTime.Now.AddMinutes(-45).ToString("s");
            Directory.CreateDirectory(Path.Combine(folder, @"PelsaVik\Service"));
            // MqHexDecode.Decode reverses Convert.ToHexString. The setting text goes into the
            // census as given, so a test can add or leave out EvaluatorFrequency.
            File.WriteAllText(Path.Combine(folder, @"PelsaVik\Service", "CenService.xml"), "<xml xmlns:z='#RowsetSchema'><z:row tUser='"
                + Convert.ToHexString(Encoding.UTF8.GetBytes(user)) + "' tPsw='' tSessionInfo='" + Convert.ToHexString(Encoding.UTF8.GetBytes(census)) + "'/></xml>");
            File.WriteAllText(census, "<census><user name='service'/>" + setting + "<project name='Desk' file='desk.xml'/><project name='Plain' file='plain.xml'/></census>");
            // Gold's steps at 10, 30 and 600 minutes bracket the 45-minute age. The inactive Old
            // SLA, the closed issue 2 and issue 3 are the cases that must stay low.
            File.WriteAllText(Path.Combine(folder, "desk.xml"), "<project features='SLAEscalation'><sla id='1' name='Gold' active='true'>"
                + "<rule minutes='10' field='priority' value='high'/><rule minutes='30' field='priority' value='urgent'/><rule minutes='600' field='owner' value='manager'/></sla>"
                + "<sla id='2' name='Old' active='false'><rule minutes='0' field='priority' value='high'/></sla>"
                + "<issue id='1' sla='1' opened='" + opened + "' priority='low'/><issue id='2' sla='1' opened='" + opened + "' closed='" + opened + "' age='45' priority='low'/>"
                + "<issue id='3' sla='2' opened='" + opened + "' priority='low'/></project>");
            // plain.xml lacks the features attribute, so it does not support SLAEscalation.
            File.WriteAllText(Path.Combine(folder, "plain.xml"), "<project><issue id='1' sla='1' opened='" + opened + "'/></project>");
            return folder;
        }
    }
}
