/*
 * Runs a background worker for a host service: OnStart stores the service control and starts a
 * thread on StartEvaluator, and OnStop clears the running flag and joins that thread. Each pass of
 * the worker opens a trusted session from the service logon file and reads the evaluator interval
 * in minutes. For each project that supports SLA escalation, it then runs the post-save update,
 * the SLA escalation rules and the queued actions, in that order. After that it closes the
 * session, forces a garbage collection and sleeps in slices until the interval has passed. The
 * public EvaluatorThreadRunning flag is shared between the service thread and the worker, and it
 * is checked between steps so a stop ends work early.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;
using System.Xml;

using MqCenCore;
using MqRulesNET;
using MqUtilsNET;

namespace MqEvaluatorCore
{
    [ComVisible(false)]
    public class MqEvaluatorEngine : IMqServiceThread
    {
        // Service control
        private IMqServiceControl service;

        // EvaluatorThread
        private Thread evaluatorThread;
        /// <summary>
        /// Set by OnStart before the worker starts and cleared by OnStop; the worker reads it at
        /// the top of each pass, between project steps, between SLAs and after each sleep slice.
        /// </summary>
        public bool EvaluatorThreadRunning = false;

        // Frequency to process the SLAs
        private TimeSpan _evaluatorFrequency;

        // -------------------------------------------------------------------
        // .ctor
        // -------------------------------------------------------------------
        public MqEvaluatorEngine()
        {
            // One minute until the first successful session replaces it with the stored setting.
            _evaluatorFrequency = new TimeSpan(0, Constants.DefaultFrequency, 0);
        }

        // -------------------------------------------------------------------
        // IMqServiceThread interface junk
        // -------------------------------------------------------------------
        bool IMqServiceThread.Running { get { return EvaluatorThreadRunning; } }

        public void OnStart(IMqServiceControl service)
        {
            // Kept so the worker can ask the service to stop if a pass throws.
            this.service = service;

            // Start the background thread
            this.evaluatorThread = new Thread(this.StartEvaluator);
            // Set before Start so the loop condition is already true when the new thread first
            // checks it; otherwise the worker could exit at once.
            EvaluatorThreadRunning = true;
            this.evaluatorThread.Start();
        }

        public void OnStop()
        {
            // Join blocks until the worker sees the flag: at most one sleep slice while idle, but
            // a running post-save update or action queue finishes first. Requires OnStart to have
            // created the thread.
            EvaluatorThreadRunning = false;

            // wait for the thread to finish
            evaluatorThread.Join();
        }

        // -------------------------------------------------------------------
        private void StartEvaluator()
        {
            try
            {
                MqEventLog.LogInformation("MqEvaluatorEngine.StartEvaluator Starting", MqEventLog.EventLogLevel.Profiler);

                // Infinite loop until service is stopped
                while (this.EvaluatorThreadRunning)
                {
                    // Profile the time used to evaluate the SLAs
                    Profiler profiler = new Profiler();

                    // 1. Get the session information from file the contains the logon information
                    // 2. Start the session w/ the information from the file
                    profiler.Start("InitializeCensus");
                    // A new session is made on every pass and closed further down whether or not
                    // it opened.
                    MqCensusSessionCore session = new MqCensusSessionCore();

                    VNLogonInfoFile logonInfoFile = new VNLogonInfoFile(VNLogonInfoFile.GetServiceLogonInfoFile());

                    MqEventLog.LogInformation("MqEvaluatorEngine.StartEvaluator Opening trusted session.", MqEventLog.EventLogLevel.Profiler);
                    // If the trusted session fails to open, the pass skips the interval update and
                    // all projects but still closes, collects and sleeps.
                    if (session.OpenTrustedSession(logonInfoFile.User, logonInfoFile.CenSessionFile, "<SERVICE_KEY>"))
                    {
                        // MQAB-1090
                        int frequency = Constants.DefaultFrequency;
                        try
                        {
                            // Interval setting in minutes; any failure reading it keeps the
                            // default of 1.
                            frequency = MqCenUtils.IfNullL(session.Settings.GetSettingValue(ConfigurationItemManager.Setting.EvaluatorFrequency));
                        }
                        catch
                        {
                            // MQAB-1238
                            // Exceptions from get settings are ignored, since we're falling back on a default value.
                        }
                        // Example: a setting of 10 gives a 10-minute span, logged as 600 seconds.
                        // A setting of 0 or less makes the sleep loop's condition false at once,
                        // so the next pass starts immediately. If the session fails on a later
                        // pass, the last value read stays in effect.
                        _evaluatorFrequency = new TimeSpan(0, frequency, 0);
                        MqEventLog.LogInformation("MqEvaluatorEngine.StartEvaluator Setting SLA evaluator frequency to [s]:" + _evaluatorFrequency.TotalSeconds, MqEventLog.EventLogLevel.Profiler);

                        profiler.Stop();

                        // 3. For each project call doPostSaveUpdate
                        foreach (VNProject project in session.Projects)
                        {
                            // ProcessOneProject logs and swallows its own errors, so one failing
                            // project does not stop the rest.
                            ProcessOneProject(project, profiler);
                        }

                        profiler.Start("UnInitializeCensus");
                        profiler.Stop();
                    }

                    profiler.Start("GC.Collect");
                    session.CloseSession();
                    GC.Collect();
                    profiler.Stop();

                    // Calculate the time spent, wish if clock changes could make evaluator go crazy.
                    profiler.Finish();
                    // Timing starts after the work, so the interval is the gap between passes, not
                    // start to start.
                    DateTime dtStart = DateTime.Now;
                    TimeSpan tmsTime = new TimeSpan(0);

                    // Sleep, Watch for stop signal while sleeping.
                    // Process in 5 second stretches to give control back to the
                    // service control to decide if the service needs to shutdown.
                    while (tmsTime < _evaluatorFrequency)
                    {
                        // Example with 1 minute (60000 ms): the remaining delta exceeds 5000, so
                        // the loop sleeps 5000 ms slices; once about 55 s have elapsed, the delta
                        // is 5000 or less and the remainder is slept in one call.
                        double delta = (_evaluatorFrequency.Subtract(tmsTime)).TotalMilliseconds;
                        if (delta <= Constants.MaxSleepTime)
                            Thread.Sleep((int)delta);
                        else
                            Thread.Sleep(Constants.MaxSleepTime);

                        // Leaving here also ends the outer loop, whose condition reads the same
                        // flag.
                        if (!this.EvaluatorThreadRunning)
                            break;

                        // Elapsed time comes from the clock, not from summing sleeps, so sleep
                        // overshoot is counted.
                        tmsTime = DateTime.Now.Subtract(dtStart);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception escaping a pass ends the worker for good, so the whole service is
                // stopped instead of running with no evaluator.
                MqEventLog.LogError(ex);
                this.service.StopService();
            }
        }

        // -------------------------------------------------------------------
        private void EvaluateSLA(MqCensusSessionCore session, VNProject project)
        {
            try
            {
                // A null project does nothing.
                if (project != null)
                {
                    try
                    {
                        // Errors while loading or evaluating SLAs are logged and not rethrown
                        // here, so ProcessOneProject still goes on to execute actions.
                        Profiler profiler = new Profiler();
                        profiler.Message(">>> SLA EVALUATION <<<\n");
                        // iterate through all activated SLAs.
                        MqSLACol slaCol = new MqSLACol(session, project);
                        slaCol.Load();

                        // Keys come back as an untyped Array; each is cast to int to look its SLA
                        // up.
                        Array keys = slaCol.Keys();
                        for (int i = 0; i < keys.GetLength(0); ++i)
                        {
                            // A stop request cuts evaluation short between SLAs; the remaining
                            // ones are skipped for this pass.
                            if (!EvaluatorThreadRunning)
                                break;

                            MqSLA sla = slaCol.Get((int)keys.GetValue(i));
                            // The engine is attached to every non-null SLA, inactive ones
                            // included, before the active check.
                            if (sla != null)
                                sla.SetEvaluatorEngine(this);
                            if (sla != null && sla.IsActive())
                            {
                                profiler.Start("DoEscalation (Project: " + project.Name + ", SLA:  " + sla.Name + ")");
                                sla.ProcessEscalationRules(session, project);
                                profiler.Stop();
                            }
                            else if (sla != null)
                            {
                                profiler.Message(string.Format("SLA ({0}) is not active and won't be evaluated.", sla.Name));
                            }
                        }
                        profiler.Finish();
                    }
                    catch (Exception ex)
                    {
                        MqEventLog.LogError(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                throw MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

        private void ExecuteActions(VNProject project)
        {
            try
            {
                // Errors here are wrapped, logged and rethrown; ProcessOneProject catches them, so
                // the project is not closed.
                ExecutableActions ea = new ExecutableActions(project.Session);
                ea.ExecuteActionsInQueue(project);
            }
            catch (Exception ex)
            {
                throw MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

        // ------------------------------------------------------------------------
        private void DoPostSaveUpdate(VNProject project)
        {
            try
            {
                // Errors are wrapped, logged and rethrown; in ProcessOneProject this skips SLA
                // evaluation, actions and the close for that project.
                var postSaveUpdate = new MqPostSaveUpdate(project.Session, project);
                postSaveUpdate.DoPostSaveUpdate(MqPostSaveUpdate.CenPostSaveUpdateType.Evaluator);
            }
            catch (Exception ex)
            {
                throw MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

        // ------------------------------------------------------------------------
        private void GetCensusSessionInfo(ref string user, ref string password, ref string sessionFile)
        {
            try
            {
                // Falls back to the plain common program files folder when the x86 path comes back
                // empty.
                string folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFilesX86);
                if (folder == "")
                    folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
                
                // Resolves to <common files>\PelsaVik\Service\CenService.xml.
                string fileName = Path.Combine(Path.Combine(folder, Constants.PelsaVikService), Constants.CenServiceFile);

                if (!File.Exists(fileName))
                    throw new Exception(string.Format("The file {0} could not be found. The session cannot be opened", fileName)); 

                XmlDocument xml = new XmlDocument();
                xml.Load(fileName);
                XmlNamespaceManager ns = new XmlNamespaceManager(xml.NameTable);
                ns.AddNamespace(Constants.zNameSpace, Constants.zNameSpaceValue);
                // The "z" prefix is mapped so "//z:row" matches; only the first matching row is
                // read.
                XmlNode node = xml.SelectSingleNode(Constants.xpathSessionData, ns);
                if (node == null)
                    throw new Exception(string.Format("Missing data or bad format in file {0}. The session cannot be opened", fileName));

                // A missing attribute gives a null node and so a NullReferenceException, which the
                // catch wraps like any other failure.
                user = node.Attributes[Constants.zUserName].InnerText;
                password = node.Attributes[Constants.zPassword].InnerText;
                sessionFile = node.Attributes[Constants.xSessionInfo].InnerText;

                // User and session file are hex-decoded; the password is decrypted only when
                // non-empty, so an empty password stays empty.
                user = MqHexDecode.Decode(user);
                sessionFile = MqHexDecode.Decode(sessionFile);

                // 9/21/2004 - 4.6.3, fb 355 opening the session
                if (password.Length > 0) 
                    password = MqCenUtils.Decrypt(password);
            }
            catch (Exception ex)
            {
                // Every failure, including the two explicit ones, is wrapped, logged and rethrown;
                // the ref arguments may already hold some updated values.
                throw MqEventLog.LogError(MqException.Wrap(ex));
            }
        }

        /// <summary>
        /// Called once per project with the pass's shared profiler; steps run in order and each
        /// later step needs the stop flag still set.
        /// </summary>
        public void ProcessOneProject(VNProject project, Profiler profiler)
        {
            try
            {
                // Open the project.
                project.Open();

                // Projects without SLA escalation are opened but get no further processing here.
                if (project.SupportsFeature(VNProject.ProjectFeature.SLAEscalation))
                {
                    MqEventLog.LogInformation("Starting to process SLA for project:" + project.Name, MqEventLog.EventLogLevel.Profiler);
                    profiler.Message("Project: " + project.Name);

                    // 2. Call doPostSaveUpdate
                    profiler.Start("PostSaveUpdate");
                    this.DoPostSaveUpdate(project);
                    profiler.Stop();

                    // A stop during the post-save update skips evaluation and actions.
                    if (this.EvaluatorThreadRunning)
                    {
                        // 3. Evaluate SLAs
                        profiler.Start("EvaluateSLA");
                        this.EvaluateSLA(project.Session, project);
                        profiler.Stop();
                    }

                    if (this.EvaluatorThreadRunning)
                    {
                        // 4. Start Actions
                        profiler.Start("ExecuteActions");
                        this.ExecuteActions(project);
                        profiler.Stop();

                        // close the project if no exceptions were raised
                        profiler.Start("CloseProject");
                        // Reached only when every step succeeded and no stop was requested;
                        // otherwise this method leaves the project open.
                        project.Close();
                        profiler.Stop();

                    }
                }
            }
            catch (Exception ex)
            {
                // Swallowed after logging so the caller's loop moves on to the next project.
                MqEventLog.LogError(ex);
            }
        }
    }
}
