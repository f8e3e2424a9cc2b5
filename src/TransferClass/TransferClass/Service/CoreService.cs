/*
 * Runs the client's service loop and answers server commands, keeping its state in static fields
 * shared by every caller: settings, the client, its profiles, the timer and a busy flag.
 * InitialiseUploadService connects, prepares the working folders and starts the timer. Each tick
 * runs RunService, which connects, reloads the client and profiles, fetches each enabled
 * non-DIRECT profile, uploads, then polls for commands. DirectUpload follows its own path for
 * DIRECT profiles. Connect must run before anything that reads localClient or localProfiles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TransferClass.Helpers;
using TransferClass.Maintenance;
using TransferClass.Models;

namespace TransferClass.Service
{
    public static class CoreService
    {
        /// <summary>
        /// Copies the ServiceSettings reference once, when the type is first used; it points to a
        /// different object only after Connect reloads the file.
        /// </summary>
        public static InstanceSettings instanceSettings = ServiceSettings.instanceSettings;
        public static LocalClient localClient;
        public static List<LocalProfile> localProfiles;
        /// <summary>
        /// Folders DeleteFolder refuses to remove; the window adds the system's own.
        /// </summary>
        public static List<string> systemPaths = new List<string>();
        /// <summary>
        /// Kept in a static field so the timer stays referenced for as long as the service runs.
        /// </summary>
        private static Timer timer;
        /// <summary>
        /// 1 while a run is in progress, 0 otherwise; it is set only through Interlocked.Exchange
        /// and reset in RunService's finally.
        /// </summary>
        private static int running;

        /// <summary>
        /// Signs in each time; loads the settings and the client when none is loaded yet, and its
        /// profiles when missing.
        /// </summary>
        private static async Task Connect(IProgress<LogEntry> progress)
        {
            // The settings file is read only until a client has been loaded; later calls reuse the
            // settings in memory.
            if (localClient == null)
            {
                instanceSettings = ServiceSettings.LoadInstanceSettings();
            }
            // Login reports its own failure; the throw stops the caller before any API call runs
            // without a token.
            if (await Authenticate.Login(progress, instanceSettings) == "Error")
            {
                throw new InvalidOperationException("Unable to authenticate");
            }
            if (localClient == null)
            {
                // A 404 gives null, turned here into an exception so no caller sees a null client.
                localClient = await Functions.GetClientByKeyAsync(Encryption.Unprotect(instanceSettings.ClientKey, "ENCRYPTION_KEY_PLACEHOLDER"))
                    ?? throw new InvalidOperationException("No client for the service key");
            }
            if (localProfiles == null)
            {
                localProfiles = await Functions.GetProfilesAsync(localClient.Id);
            }
        }

        /// <summary>
        /// Sends one file under the name fileData through the first enabled DIRECT profile; returns
        /// the transfer's status, or "Error".
        /// </summary>
        public static async Task<string> DirectUpload(IProgress<LogEntry> progress, string fileName, string fileData)
        {
            try
            {
                await Connect(progress);
                // The first match in the server's list order wins.
                var profile = localProfiles.FirstOrDefault(x => x.Enabled && string.Equals(x.TransferType, "DIRECT", StringComparison.OrdinalIgnoreCase))
                    ?? throw new InvalidOperationException("No enabled DIRECT profile");
                // WorkingDirectory "D:\Work\" with profile 3 titled "Orders" gives
                // "D:\Work\3_Orders"; the title is used in the path as it stands.
                var uploadPath = localClient.WorkingDirectory.TrimEnd('\\') + "\\" + profile.Id + "_" + profile.Title;
                Directory.CreateDirectory(uploadPath);
                // fileData is the name given to the copy, and fileName is the source path; the
                // copy overwrites an existing file.
                var file = new FileInfo(uploadPath + "\\" + fileData);
                File.Copy(fileName, file.FullName, true);
                var transfer = await UploadFiles.RegisterFile(progress, file, profile, new FileInfo(fileName));
                await UploadFiles.SendAsync(progress, transfer, 10);
                return transfer.Status;
            }
            catch (Exception ex)
            {
                progress.Report(new LogEntry { Index = 1, level = 1, Message = "Direct upload failed " + ex.Message });
                return "Error";
            }
        }

        /// <summary>
        /// Prepares the working folders and runs the service every PollInterval seconds, the first
        /// time at once when runNow.
        /// </summary>
        public static async Task InitialiseUploadService(IProgress<LogEntry> progress, bool runNow)
        {
            await Connect(progress);
            await LocalMaintenance.InitaliseWorkingFolders();
            // Disposes any earlier timer first, so calling this again leaves one timer, not two.
            StopService();
            // Seconds to milliseconds: 60 gives 60000. A period of 0 makes System.Threading.Timer
            // fire only once.
            var period = localClient.PollInterval * 1000;
            // The callback runs on a thread-pool thread; RunService catches its own exceptions, so
            // none escape the callback.
            timer = new Timer(async state => await RunService(progress), null, runNow ? 0 : period, period);
        }

        /// <summary>
        /// One run: sign in, reload, fetch each enabled profile but DIRECT ones, upload, poll. A run
        /// still going makes the next tick skip.
        /// </summary>
        private static async Task RunService(IProgress<LogEntry> progress)
        {
            // Exchange sets the flag and returns the old value; an old value of 1 means a run is
            // still going, so this tick is dropped rather than queued.
            if (Interlocked.Exchange(ref running, 1) == 1)
            {
                return;
            }
            try
            {
                await Connect(progress);
                // Reloading on every run picks up client and profile changes made on the server.
                await loadSettings(localClient.Id);
                foreach (var profile in localProfiles.Where(x => x.Enabled && !string.Equals(x.TransferType, "DIRECT", StringComparison.OrdinalIgnoreCase)))
                {
                    await Fetch.FetchbyPath(progress, profile, localClient.WorkingDirectory);
                }
                await UploadFiles.UploadSendAsync(progress, 5, 10);
                await PollServer(progress, localClient.Id);
            }
            catch (Exception ex)
            {
                progress.Report(new LogEntry { Index = 1, level = 1, Message = "Service run failed " + ex.Message });
            }
            finally
            {
                // Reset in finally so a failed run does not block every later tick.
                running = 0;
            }
        }

        public static void StopService()
        {
            timer?.Dispose();
            timer = null;
        }

        public static async Task loadSettings(int clientId)
        {
            // The client is found by its key; the profiles come from the id the caller passes,
            // which RunService takes from the client loaded before this call.
            localClient = await Functions.GetClientByKeyAsync(Encryption.Unprotect(instanceSettings.ClientKey, "ENCRYPTION_KEY_PLACEHOLDER"));
            localProfiles = await Functions.GetProfilesAsync(clientId);
        }

        /// <summary>
        /// Runs each pending server command through the LocalMaintenance method of its name and
        /// posts the result back; a failing or unknown command gives an Error result.
        /// </summary>
        public static async Task PollServer(IProgress<LogEntry> progress, int clientId)
        {
            var commands = await ApiClient.GetAsync<List<TransferCommand>>("api/commands?clientId=" + clientId);
            foreach (var command in commands)
            {
                progress.Report(new LogEntry { Index = 2, level = 1, Message = "Running " + command.Command });
                TransferHealthMessage result;
                try
                {
                    // A command that throws gets a 500 result with status "Error" and the
                    // exception text as its results; its message is the command name plus
                    // "Results", e.g. "ShowQueueResults".
                    result = await RunCommand(progress, command, clientId);
                }
                catch (Exception ex)
                {
                    result = Result(clientId, command.ProfileId, 500, command.Command + "Results", ex.Message, "Error");
                }
                // Set here whatever the maintenance method put in the result.
                result.ClientId = clientId;
                // Each result is posted before the next command runs, so results go back in
                // command order.
                await ApiClient.PostAsync<TransferHealthMessage>("api/health", result);
            }
        }

        private static async Task<TransferHealthMessage> RunCommand(IProgress<LogEntry> progress, TransferCommand command, int clientId)
        {
            // Null when the command's ProfileId is not among the loaded profiles; it is passed on
            // as null.
            var profile = localProfiles?.FirstOrDefault(x => x.Id == command.ProfileId);
            // Names match exactly, case included; anything else reaches default and becomes an
            // Error result in PollServer.
            switch (command.Command)
            {
                case "ShowQueue": return LocalMaintenance.ShowQueue(command.Path);
                case "MoveQueue": return LocalMaintenance.MoveQueue(command.Path);
                case "ShowQueueDirectories": return LocalMaintenance.ShowQueueDirectories(command.Path);
                case "ShowProfile": return LocalMaintenance.ShowProfile(profile, command.FileAge);
                case "ShowProfileDirectories": return LocalMaintenance.ShowProfileDirectories(localProfiles);
                case "MoveProfile": return LocalMaintenance.MoveProfile(command.Files, command.Path);
                case "DiskSpace": return LocalMaintenance.DiskSpace(clientId);
                case "ServiceLog": return LocalMaintenance.ServiceLog(clientId);
                case "MachineInfo": return LocalMaintenance.MachineInfo(clientId);
                case "ShowDirectories": return LocalMaintenance.ShowDirectories(command.Path, profile);
                case "CreateFolder": return LocalMaintenance.CreateFolder(command.Path, profile);
                case "DeleteFolder": return LocalMaintenance.DeleteFolder(command.Path, profile);
                case "ShowUploadFiles": return LocalMaintenance.ShowUploadFiles(command.Path, profile);
                case "ShowProfileFiles": return LocalMaintenance.ShowProfileFiles(profile);
                case "MoveFiles": return await LocalMaintenance.MoveFiles(progress, command.Files, command.Path, command.Move, profile, command.TempDirectory, command.ProfileFolder);
                case "DeleteFiles": return LocalMaintenance.DeleteFiles(command.Files, profile, command.ProfileFolder);
                case "InitaliseWorkingFolders":
                    var initialised = await LocalMaintenance.InitaliseWorkingFolders();
                    // The returned text serves as both the results and the status; -1 means no
                    // profile.
                    return Result(clientId, -1, 200, "InitaliseWorkingFoldersResults", initialised, initialised);
                default: throw new NotSupportedException("Unknown command " + command.Command);
            }
        }

        private static TransferHealthMessage Result(int clientId, int profileId, int code, string message, string results, string status)
        {
            return new TransferHealthMessage { ClientId = clientId, Code = code, ProfileId = profileId, Message = message, MessageDate = DateTime.UtcNow, Results = results, Status = status };
        }
    }
}
