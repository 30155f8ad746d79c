/*
 * Runs the engine's per-project processing directly on a fresh test folder and checks what reaches
 * disk. Process reopens the census as "service" on each call, so every pass gets new project
 * handles. Saved rereads desk.xml, so the assertions see the saved file rather than the document
 * in memory.
 */
using System.IO;
using System.Xml;

using MqCenCore;
using MqEvaluatorCore;
using MqUtilsNET;
using Xunit;

namespace MqESVC.Tests
{
    public class ProjectTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder and engine.
        /// </summary>
        private string folder = TestFolder.Make("service", "");
        private MqEvaluatorEngine engine = new MqEvaluatorEngine();

        private VNProject Process(int index)
        {
            MqCensusSessionCore session = new MqCensusSessionCore();
            session.OpenTrustedSession("service", Path.Combine(folder, "census.xml"), "");
            // Index 0 is Desk (desk.xml) and index 1 is Plain (plain.xml), in census order.
            VNProject project = session.Projects[index];
            engine.ProcessOneProject(project, new Profiler());
            return project;
        }

        private XmlElement Saved(string id)
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(Path.Combine(folder, "desk.xml"));
            return (XmlElement)xml.SelectSingleNode("/project/issue[@id='" + id + "']");
        }

        [Fact]
        public void ProcessOneProjectEscalatesAndSaves()
        {
            engine.EvaluatorThreadRunning = true;
            Process(0);
            // Issue 1 is 45 minutes old, so the 10- and 30-minute steps are reached and the
            // 600-minute step is not. The saved issue shows urgent and two steps, and the queue is
            // empty before saving.
            Assert.Equal("45", Saved("1").GetAttribute("age"));
            Assert.Equal("urgent", Saved("1").GetAttribute("priority"));
            Assert.Equal("2", Saved("1").GetAttribute("escalated"));
            Assert.DoesNotContain("<action", File.ReadAllText(Path.Combine(folder, "desk.xml")));
        }

        [Fact]
        public void EscalationTakesReachedStepsOnceAndOnlyOfOpenIssuesOfActiveSLAs()
        {
            engine.EvaluatorThreadRunning = true;
            Process(0);
            Assert.Equal("urgent", Saved("1").GetAttribute("priority"));
            Assert.False(Saved("1").HasAttribute("owner"));
            // Issue 2 is closed, and issue 3 belongs to the inactive SLA, whose 0-minute step
            // would otherwise match at any age.
            Assert.Equal("low", Saved("2").GetAttribute("priority"));
            Assert.Equal("low", Saved("3").GetAttribute("priority"));

            // A second pass queues nothing that was queued before
            string desk = Path.Combine(folder, "desk.xml");
            // Resetting the priority on disk shows that escalated=2 keeps both steps from being
            // queued again.
            File.WriteAllText(desk, File.ReadAllText(desk).Replace("priority=\"urgent\"", "priority=\"low\""));
            Process(0);
            Assert.Equal("low", Saved("1").GetAttribute("priority"));
        }

        [Fact]
        public void ProjectWithoutTheFeatureIsNotChanged()
        {
            string before = File.ReadAllText(Path.Combine(folder, "plain.xml"));
            engine.EvaluatorThreadRunning = true;
            Process(1);
            // plain.xml has no features attribute, and the file must come back unchanged character
            // for character.
            Assert.Equal(before, File.ReadAllText(Path.Combine(folder, "plain.xml")));
        }

        [Fact]
        public void EngineNotRunningStopsAfterThePostSaveUpdateUnsaved()
        {
            string before = File.ReadAllText(Path.Combine(folder, "desk.xml"));
            // Without EvaluatorThreadRunning set, the age stamp exists in memory while the file
            // stays as it was.
            Assert.NotNull(Process(0).Document.SelectSingleNode("//issue/@age"));
            Assert.Equal(before, File.ReadAllText(Path.Combine(folder, "desk.xml")));
        }
    }
}
