/*
 * Holds the process-wide settings and token, and reads and writes the settings file as indented
 * JSON under the common application data folder. Until a load, instanceSettings has an empty
 * ClusterDetails, so code reading its fields doesn't hit a null. LoadInstanceSettings replaces
 * instanceSettings, but SaveInstanceSettings only writes the file and leaves the object in memory
 * as it is.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using TransferClass.Models;

namespace TransferClass.Service
{
    public static class ServiceSettings
    {
        public static InstanceSettings instanceSettings = new InstanceSettings { ClusterDetails = new Cluster() };
        public static ClusterStore clusterStore = new ClusterStore();
        public static string settingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "UploadClient", "instance.json");

        /// <summary>
        /// A missing file gives empty settings with no ClusterDetails; the result is also kept in
        /// instanceSettings.
        /// </summary>
        public static InstanceSettings LoadInstanceSettings()
        {
            instanceSettings = File.Exists(settingsFile) ? JsonConvert.DeserializeObject<InstanceSettings>(File.ReadAllText(settingsFile)) : new InstanceSettings();
            return instanceSettings;
        }

        public static void SaveInstanceSettings(InstanceSettings settings)
        {
            // Creates the folder first, since WriteAllText can't create a missing folder.
            Directory.CreateDirectory(Path.GetDirectoryName(settingsFile));
            File.WriteAllText(settingsFile, JsonConvert.SerializeObject(settings, Formatting.Indented));
        }

        public static string CreateWorkingDirectory(string path)
        {
            try
            {
                // Succeeds as well when the folder already exists.
                Directory.CreateDirectory(path);
                return "Success";
            }
            catch (Exception ex)
            {
                // Failures come back as the exception message instead of "Success", rather than
                // being thrown.
                return ex.Message;
            }
        }
    }
}
