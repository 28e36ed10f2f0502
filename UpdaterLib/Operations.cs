/*
 * Reads and writes the update configuration and the updater state for the service and the updater.
 */
using System.IO;
using UpdaterLib.Utils;

namespace UpdaterLib
{
    public class Operations
    {
        /// <summary>
        /// Returns the state passed in when there is no state file yet.
        /// </summary>
        public UpdaterState LoadUpdaterStateConfiguration(string path, UpdaterState state)
        {
            return File.Exists(path) ? XmlFile.Load<UpdaterState>(path) : state;
        }

        public AutoUpdateConfiguration LoadAutoUpdateConfiguration(string path)
        {
            return XmlFile.Load<AutoUpdateConfiguration>(path);
        }

        public void SaveUpdaterState(string path, UpdaterState state)
        {
            XmlFile.Save(path, state);
        }
    }
}

namespace UpdaterLib.Utils
{
    public static class XmlFile
    {
        public static T Load<T>(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return (T)new System.Xml.Serialization.XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        public static void Save<T>(string path, T value)
        {
            using (var stream = File.Create(path))
            {
                new System.Xml.Serialization.XmlSerializer(typeof(T)).Serialize(stream, value);
            }
        }
    }
}
