/*
 * Runs the engine as the service would, with a test folder as the working directory, and judges it
 * by its console log and the saved project files. The class is its own IMqServiceControl, so a
 * StopService call from the engine shows up in the stopped flag.
 */
using System;
using System.IO;
using System.Threading;

using MqCenCore;
using MqEvaluatorCore;
using MqUtilsNET;
using Xunit;

namespace MqESVC.Tests
{
    // The service reads its logon file from the working folder, so these tests run one at a time.
    public class ServiceTests : IMqServiceControl
    {
        private bool stopped;
        private StringWriter log = new StringWriter();

        void IMqServiceControl.StopService()
        {
            stopped = true;
        }

        // Runs the service in the folder until it stops itself or logs the text (bounded wait).
        private void Run(string folder, string until)
        {
            Directory.SetCurrentDirectory(folder);
            Console.SetOut(log);
            // Errors go to the same StringWriter, so one search covers every log line.
            Console.SetError(Console.Out);
            MqEvaluatorEngine engine = new MqEvaluatorEngine();
            engine.OnStart(this);
            // At most 300 sleeps of 100 ms, about 30 seconds; OnStop runs however the wait ends.
            for (int i = 0; i < 300 && !stopped && !Logged(until); i++)
                Thread.Sleep(100);
            engine.OnStop();
        }

        private bool Logged(string text)
        {
            // The lock is taken on Console.Out, the writer that MqEventLog writes through.
            lock (Console.Out)
            {
                return log.ToString().Contains(text);
            }
        }

        [Fact]
        public void ServiceCycleEscalatesTheProjects()
        {
            // A frequency setting of 2 is expected to show up in the log as [s]:120.
            string folder = TestFolder.Make("service", "<setting name='EvaluatorFrequency' value='2'/>");
            Run(folder, "GC.Collect");
            Assert.False(stopped);
            Assert.True(Logged("[s]:120"));
            Assert.Contains("priority=\"urgent\"", File.ReadAllText(Path.Combine(folder, "desk.xml")));
        }

        [Fact]
        public void MissingLogonFileStopsTheService()
        {
            // A fresh empty folder holds no logon file; the engine must stop the service and log
            // that file's name.
            Run(Directory.CreateTempSubdirectory().FullName, "GC.Collect");
            Assert.True(stopped);
            Assert.True(Logged("CenService.xml"));
        }

        [Fact]
        public void RefusedSignInLeavesTheProjectsAlone()
        {
            // The logon file names intruder, but the census lists only service, so sign-in is
            // refused and desk.xml must stay identical.
            string folder = TestFolder.Make("intruder", "");
            string before = File.ReadAllText(Path.Combine(folder, "desk.xml"));
            Assert.False(new MqCensusSessionCore().OpenTrustedSession("intruder", Path.Combine(folder, "census.xml"), ""));
            Run(folder, "GC.Collect");
            Assert.Equal(before, File.ReadAllText(Path.Combine(folder, "desk.xml")));
        }

        [Fact]
        public void MissingFrequencySettingFallsBackOnTheDefault()
        {
            string folder = TestFolder.Make("service", "");
            MqCensusSessionCore session = new MqCensusSessionCore();
            session.OpenTrustedSession("service", Path.Combine(folder, "census.xml"), "");
            // No setting element is written, so the lookup throws, and the run is still expected
            // to log [s]:60.
            Assert.Throws<MqException>(() => session.Settings.GetSettingValue(ConfigurationItemManager.Setting.EvaluatorFrequency));
            Run(folder, "GC.Collect");
            Assert.True(Logged("[s]:60"));
        }
    }
}
