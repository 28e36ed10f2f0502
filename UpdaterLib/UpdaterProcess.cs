/*
 * The update itself: copies the files of the update source folder into the install folder when an
 * update is due (or at once), then records the time in the updater state file, which the service
 * waits for.
 */
using System;
using System.Diagnostics;
using System.IO;
using DLibCommon;

namespace UpdaterLib
{
    public class UpdaterProcess
    {
        private readonly Operations commonOp = new Operations();

        /// <summary>
        /// Checks run in a fixed order: config file, source folder, due time, running programs.
        /// Each failure returns before any copy and before the state is saved.
        /// </summary>
        public void Update(bool installNow, bool ignoreRunningProcesses)
        {
            if (!File.Exists(Configuration.UpdateConfigFilePath))
            {
                Fail("Updates config file --{0}-- not found. No update is installed.", Configuration.UpdateConfigFilePath);
                return;
            }

            AutoUpdateConfiguration autoUpdateConfig = commonOp.LoadAutoUpdateConfiguration(Configuration.UpdateConfigFilePath);
            if (!Directory.Exists(autoUpdateConfig.UpdateSource))
            {
                Fail("Update source folder --{0}-- not found. No update is installed.", autoUpdateConfig.UpdateSource);
                return;
            }

            // Without a state file, LastUpdate is DateTime.MinValue, so the first run is always
            // due.
            UpdaterState updaterState = commonOp.LoadUpdaterStateConfiguration(Configuration.UpdaterStateFilePath, new UpdaterState());
            TimeSpan delta = DateTime.UtcNow - updaterState.LastUpdate;
            // The service's rule: whole days passed since the last update.
            if (!installNow && delta.Days < (autoUpdateConfig.Interval == AutoUpdateConfiguration.UpdateInterval.OnceAWeek ? 7 : 1))
            {
                LANDETROLog.LogInfo("No update is due: {0} passed since the last update, the interval is {1}.", delta, autoUpdateConfig.Interval);
                return;
            }

            // Only the files directly in the source folder; subfolders are not copied.
            string[] files = Directory.GetFiles(autoUpdateConfig.UpdateSource);
            if (!ignoreRunningProcesses)
            {
                foreach (string file in files)
                {
                    string name = Path.GetFileNameWithoutExtension(file);
                    // For example, sleep.exe in the source is refused while any process named
                    // sleep is running.
                    if (Path.GetExtension(file).Equals(".exe", StringComparison.OrdinalIgnoreCase) && Process.GetProcessesByName(name).Length > 0)
                    {
                        Fail("Process {0} is running. No update is installed.", name);
                        return;
                    }
                }
            }

            for (int i = 0; i < files.Length; i++)
            {
                string name = Path.GetFileName(files[i]);
                // Existing files in the install folder are overwritten.
                File.Copy(files[i], Path.Combine(Configuration.HomeFolder, name), true);
                // Counts from 1: the second of two files shows "2 of 2".
                MiscUtils.Progress.ProgressUtils.Show("{0} {1} of {2}", name, i + 1, files.Length);
            }

            // Saved only after every file has been copied; the service waits for this state file.
            updaterState.LastUpdate = DateTime.UtcNow;
            commonOp.SaveUpdaterState(Configuration.UpdaterStateFilePath, updaterState);
            LANDETROLog.LogInfo("Update installed: {0} files from --{1}--.", files.Length, autoUpdateConfig.UpdateSource);
        }

        /// <summary>
        /// Failures go both to the log and to standard output.
        /// </summary>
        private static void Fail(string format, params object[] args)
        {
            LANDETROLog.LogError(format, args);
            Console.WriteLine(format, args);
        }
    }
}
