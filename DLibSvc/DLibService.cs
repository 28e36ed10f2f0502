/*
 * Runs the product as a Windows service: on start it begins server listening and launches a worker
 * thread that polls every five seconds for a due automatic update. Each poll reads the updater
 * state and auto-update configuration files and compares the time since the last update with the
 * daily or weekly interval. When an update is due it starts updater.exe, then rereads the state
 * file every two seconds until its last-update time changes. One manual-reset stop signal, created
 * in OnStart before the thread starts, ends every wait so that OnStop can join the thread.
 */
using System;
using System.ServiceProcess;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using DLib.Server;
using UpdaterLib;
using System.IO;

namespace DLibSvc
{
    public partial class DLibService : ServiceBase
    {
        private Thread backgroundTasks;
        private EventWaitHandle stopSignal;

        /// <summary>
        /// Both values are milliseconds passed to WaitOne.
        /// </summary>
        private readonly int tasksCheckSleepTime = 5000;
        private readonly int checkForUpdateCompletionIdleTime = 2000;

        private UpdaterLib.Operations commonOp;

        public DLibService()
        {
            InitializeComponent();
            
            commonOp = new Operations();
        }

        protected override void OnStart(string[] args)
        {
            LANDETROLog.LogInfo("Starting service.");

            ServerMgr.StartListening();

            // Manual reset keeps the signal set once raised, so the inner wait in CheckForUpdates
            // and the loop condition in RunBackgroundTasks both see it; an auto-reset event would
            // be cleared by the first wait and leave the outer loop running.
            stopSignal = new EventWaitHandle(false, EventResetMode.ManualReset);
            backgroundTasks = new Thread(RunBackgroundTasks);
            backgroundTasks.Start();
        }

        protected override void OnStop()
        {
            LANDETROLog.LogInfo("Stopping service.");

            stopSignal.Set();
            // Blocks until the worker sees the signal; during the update wait this takes at most
            // about two seconds.
            backgroundTasks.Join();
        }

        private void RunBackgroundTasks()
        {
            try
            {
                // Once set, the flag stays set for the life of the thread, so a missing config
                // file stops all checks until the service restarts.
                bool skipCheckForUpdates = false;

                // WaitOne returns false after each five-second timeout and true as soon as stop is
                // signaled, which ends the loop.
                while (!stopSignal.WaitOne(tasksCheckSleepTime))
                {
                    if (!skipCheckForUpdates)
                    {
                        CheckForUpdates(out skipCheckForUpdates);
                    }
                }

            }
            catch (Exception ex)
            {
                LANDETROLog.LogWarning("Exception while running DLib background tasks. DLib will continue, but no background tasks will be executed. Exception is: {0}", ex.ToString());
            }
        }

        private void CheckForUpdates(out bool skipCheckForUpdates)
        {
            skipCheckForUpdates = false;
            
            DateTime lastCheck;

            var updaterState = new UpdaterState();
            AutoUpdateConfiguration autoUpdateConfig;

            TimeSpan delta;

            if (!File.Exists(Configuration.UpdateConfigFilePath))
            {
                LANDETROLog.LogWarning("Updates config file --{0}-- not found. No further checks for update will be performed.", Configuration.UpdateConfigFilePath);

                skipCheckForUpdates = true;

                return;
            }

            updaterState = commonOp.LoadUpdaterStateConfiguration(Configuration.UpdaterStateFilePath, updaterState);
            autoUpdateConfig = commonOp.LoadAutoUpdateConfiguration(Configuration.UpdateConfigFilePath);

            lastCheck = updaterState.LastUpdate;

            LANDETROLog.LogInfo("Last update date is: {0}", updaterState.LastUpdate.ToString());

            delta = DateTime.UtcNow - updaterState.LastUpdate;
            LANDETROLog.LogInfo("The time passed since the last update is: {0}", delta.ToString());

            // Days is the whole-day part of the span: 23 h 59 min gives 0, so a daily update
            // waits, while 7 days 2 h gives 7, so a weekly update runs.
            if ((autoUpdateConfig.Interval == AutoUpdateConfiguration.UpdateInterval.OnceADay && delta.Days >= 1) || (autoUpdateConfig.Interval == AutoUpdateConfiguration.UpdateInterval.OnceAWeek && delta.Days >= 7))
            {
                
                if (!StartUpdater())
                {
                    return;
                }

                // lastCheck holds the time read before the launch; the loop ends only once a
                // reload shows a different LastUpdate.
                while (lastCheck == updaterState.LastUpdate)
                {
                    updaterState = commonOp.LoadUpdaterStateConfiguration(Configuration.UpdaterStateFilePath, updaterState);
                    autoUpdateConfig = commonOp.LoadAutoUpdateConfiguration(Configuration.UpdateConfigFilePath);

                    // wait with the check for new configuration while the Update manager performing the update
                    if (stopSignal.WaitOne(checkForUpdateCompletionIdleTime))
                    {
                        // The signal stays set, so the outer loop in RunBackgroundTasks also
                        // exits.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether the updater process was started; CheckForUpdates waits for it only then.
        /// </summary>
        private bool StartUpdater()
        {
            try
            {
                ProcessStartInfo updaterInfo = new ProcessStartInfo();
                updaterInfo.FileName = Path.Combine(Configuration.HomeFolder, "updater.exe");
                updaterInfo.CreateNoWindow = true;

                if (File.Exists(updaterInfo.FileName))
                {
                    LANDETROLog.LogInfo("Starting {0} ", updaterInfo.FileName);
                    updaterInfo.Arguments = "/IgnoreRunningProcesses";
                    Process.Start(updaterInfo);
                    return true;
                }
                else
                {
                    LANDETROLog.LogInfo("Updater file not found !!");
                }
            }
            catch (Exception ex)
            {
                LANDETROLog.LogInfo("Exception invoking updater.exe {0}, {1}", ex.Message, ex.StackTrace);
            }
            return false;
        }
    }
}
