/*
 * Where the programs find their files: the install folder, which holds this library, and the two
 * XML files in it.
 */
using System;
using System.IO;

namespace UpdaterLib
{
    public static class Configuration
    {
        public static readonly string HomeFolder = Path.GetDirectoryName(typeof(Configuration).Assembly.Location);
        public static readonly string UpdateConfigFilePath = Path.Combine(HomeFolder, "UpdateConfig.xml");
        public static readonly string UpdaterStateFilePath = Path.Combine(HomeFolder, "UpdaterState.xml");
    }

    public class AutoUpdateConfiguration
    {
        public enum UpdateInterval { OnceADay, OnceAWeek }

        public UpdateInterval Interval;

        /// <summary>
        /// Folder the update files are copied from; it stands in for the update server.
        /// </summary>
        public string UpdateSource;
    }

    public class UpdaterState
    {
        /// <summary>
        /// UTC time of the last installed update.
        /// </summary>
        public DateTime LastUpdate;
    }
}
