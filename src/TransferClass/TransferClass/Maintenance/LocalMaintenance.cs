/*
 * Maintenance operations on local folders for the transfer service. They list queued files and
 * folders, archive a queue into a time-stamped subfolder, move, copy or delete files, create or
 * delete folders, and report drive, machine and service-log details. Each public method builds a
 * TransferHealthMessage with defaults (Code 200, Results "None", Status "Completed" or
 * "Informative"), then overwrites Results with JSON or text and sets Status and sometimes Code
 * when something fails. Profile-bound file work runs inside an Impersonator using block when the
 * profile's PathUserName is neither "NONE" nor empty, so only that work runs under the profile's
 * credentials. Profile and client settings are read from CoreService.localProfiles and
 * CoreService.localClient. InitaliseWorkingFolders attaches folder watchers whose Created events
 * go to FileSystemWatcher_Created, which passes each new file to CoreService.DirectUpload.
 */
using DotNet.Globbing;
using Newtonsoft.Json;
using Serilog;
using TransferClass.Models;
using TransferClass.Helpers;
using TransferClass.Service;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using IdentityModel.Client;
using TransferAPI.Models;
using TransferAPI.Helpers;
using UploadClass20.Models;
using UploadClass20.Helpers;

namespace TransferClass.Maintenance
{
    /// <summary>
    /// Holds no fields of its own, so each method stands alone and gets all its state from its
    /// arguments or from CoreService.
    /// </summary>
    public static class LocalMaintenance 
    {
        /// <summary>
        /// Lists only the files directly inside upload, because GetFiles with no arguments does not
        /// recurse. A missing folder gives Status "Error", Code 404 and a text Results; an empty
        /// folder gives the JSON "[]".
        /// </summary>
        public static TransferHealthMessage ShowQueue(string upload)
        {
            var queueResults = new TransferHealthMessage
            {
                ClientId = 1,
                Code = 200,
                ProfileId = -1,
                Message = "ShowQueueResults",
                MessageDate = DateTime.UtcNow,
                Results = "None",
                Status = "Completed"
            };

            // Directory.Exists also returns false for a null, empty or invalid path and for a
            // folder the process may not read, so all of those take the 404 branch.
            if (!Directory.Exists(upload))
            {
                queueResults.Results = "Directory does not exist " + upload;
                queueResults.Status = "Error";
                queueResults.Code = (int)System.Net.HttpStatusCode.NotFound;
            }

            else
            {
                var uploadDirectory = new DirectoryInfo(upload);
                var uploadFiles = uploadDirectory.GetFiles().ToList();
                var uploadFilesDTO = new List<FileInfoDTO>();

                foreach (var file in uploadFiles)
                {
                    // A file whose properties can't be read, for example one removed between
                    // GetFiles and reading Length, is left out and the loop carries on with the
                    // rest.
                    try
                    {
                        var dto = new FileInfoDTO
                        {
                            Extension = file.Extension,
                            FileCreated = file.CreationTimeUtc,
                            FileModified = file.LastWriteTimeUtc,
                            FileName = file.Name,
                            FilePath = file.FullName,
                            Length = file.Length
                        };

                        uploadFilesDTO.Add(dto);

                    }
                    catch { }
                }

                // Results holds a JSON array of FileInfoDTO; with no files it is "[]".
                queueResults.Results = JsonConvert.SerializeObject(uploadFilesDTO);
            }

            return queueResults;
        }

        /* Move the files to the archive directory */
        public static TransferHealthMessage MoveQueue(string upload)
        {
            // Archives the queue by moving every top-level file into a new subfolder of upload
            // itself. Because the listing above does not recurse, archived files no longer show up
            // in ShowQueue.
            var queueResults = new TransferHealthMessage
            {
                ClientId = 1,
                Code = 200,
                ProfileId = -1,
                Message = "MoveQueueResults",
                MessageDate = DateTime.UtcNow,
                Results = "None",
                Status = "Completed"
            };

            if (!Directory.Exists(upload))
            {
                queueResults.Results = "Directory does not exist " + upload;
                queueResults.Status = "Error";
                queueResults.Code = (int)System.Net.HttpStatusCode.NotFound;
            }

            else
            {
                var uploadDirectory = new DirectoryInfo(upload);
                var uploadFiles = uploadDirectory.GetFiles().ToList();
                if (uploadFiles.Any())
                {
                    /* Create a directory to store the files in */
                    upload = upload.TrimEnd('\\');
                    // The folder name is the UTC time as day, month, two-digit year, hour, minute
                    // and second with no separators, 12 digits in all. Two calls within the same
                    // second reuse the same folder, since CreateDirectory does nothing when it
                    // already exists.
                    var archiveFolder = upload + "\\" + DateTime.UtcNow.ToString("ddMMyyHHmmss");
                    Directory.CreateDirectory(archiveFolder);

                    foreach (var file in uploadFiles)
                    {
                        archiveFolder = archiveFolder.TrimEnd('\\');
                        // There is no try here: if a same-named file is already in the archive
                        // folder or a move fails, File.Move throws out of the method. Files moved
                        // before that point stay moved.
                        File.Move(file.FullName, archiveFolder + "\\" + file.Name);
                    }
                    // These FileInfo objects were taken before the move and the static File.Move
                    // does not update them, so they describe the files at their original
                    // locations.
                    queueResults.Results = JsonConvert.SerializeObject(uploadFiles);
                    queueResults.Status = "Completed";
                }
                else
                {
                    queueResults.Results = "No Files To Move";
                    queueResults.Status = "Completed";
                }
            }

            return queueResults;
        }

        /// <summary>
        /// Returns the upload folder followed by its immediate subfolders, one level deep,
        /// serialized as DirectoryInfo objects.
        /// </summary>
        public static TransferHealthMessage ShowQueueDirectories(string upload)
        {
            var directoryResults = new TransferHealthMessage
            {
                ClientId = 1,
                Code = 200,
                ProfileId = -1,
                Message = "ShowQueueDirectoryResults",
                MessageDate = DateTime.UtcNow,
                Results = "None",
                Status = "Completed"
            };

            if (!Directory.Exists(upload))
            {
                directoryResults.Results = "Directory does not exist " + upload;
                directoryResults.Status = "Error";
                directoryResults.Code = (int)System.Net.HttpStatusCode.NotFound;
            }

            else
            {
                var uploadDirectories = new List<DirectoryInfo>();
                var uploadDirectory = new DirectoryInfo(upload);
                uploadDirectories.Add(uploadDirectory);
                // GetDirectories without a search option returns direct children only. Deeper
                // levels are not included.
                uploadDirectories.AddRange(uploadDirectory.GetDirectories());
                directoryResults.Results = JsonConvert.SerializeObject(uploadDirectories);
            }

            return directoryResults;
        }

        /// <summary>
        /// Lists the files in the profile's PathName whose last write is within fileAge days. There
        /// is no existence check, so a missing folder throws from GetFiles to the caller.
        /// </summary>
        public static TransferHealthMessage ShowProfile(LocalProfile localProfile, int fileAge)
        {
            var profileResults = new TransferHealthMessage
            {
                ClientId = 1,
                Code = 200,
                ProfileId = localProfile.Id,
                Message = "ShowProfileResults",
                MessageDate = DateTime.UtcNow,
                Results = "None",
                Status = "Completed"
            };

            var folder = new DirectoryInfo(localProfile.PathName);
            // The cutoff is now minus fileAge days, read again for each file. With fileAge 7, a
            // file written 3 days ago is kept and one written 10 days ago is dropped. With fileAge
            // 0, only files stamped later than now pass.
            var files = folder.GetFiles().Where(x => x.LastWriteTimeUtc > DateTime.UtcNow.AddDays(-fileAge)).ToList();
            profileResults.Results = JsonConvert.SerializeObject(files);
            return profileResults;
        }
        /// <summary>
        /// For each profile in order, adds its folder and then that folder's immediate subfolders
        /// to one flat list. Profiles that share a path add the same folders twice. An empty list
        /// gives "[]", and a missing folder throws to the caller.
        /// </summary>
        public static TransferHealthMessage ShowProfileDirectories(List<LocalProfile> localProfiles)
        {
            var showDirectoriesResults = new TransferHealthMessage
            {
                ClientId = 1,
                Code = 200,
                ProfileId = -1,
                Message = "ShowProfileDirectoryResults",
                MessageDate = DateTime.UtcNow,
                Results = "None",
                Status = "Completed"
            };

            List<DirectoryInfo> directories = new List<DirectoryInfo>();
            foreach (var localProfile in localProfiles)
            {
                var parent = new DirectoryInfo(localProfile.PathName);
                directories.Add(parent);
                var subdirectories = parent.GetDirectories().ToList();
                directories.AddRange(subdirectories);
            }
            showDirectoriesResults.Results = JsonConvert.SerializeObject(directories);
            return showDirectoriesResults;
        }

        /// <summary>
        /// Checks the target folder first and then the list, so a missing folder reports 404 even
        /// when there are no files. Results lists the destination paths. A failing move throws out
        /// of the loop, and files moved before it stay moved.
        /// </summary>
        public static TransferHealthMessage MoveProfile(List<string> files, string MoveToFolder)
        {
            var profileResults = new TransferHealthMessage
            {
                ClientId = 1,
                Code = 200,
                ProfileId = -1,
                Message = "MoveProfileResults",
                MessageDate = DateTime.UtcNow,
                Results = "None",
                Status = "Completed"
            };

            if (!Directory.Exists(MoveToFolder))
            {
                profileResults.Results = "Directory does not exist ";
                profileResults.Status = "Error";
                profileResults.Code = (int)System.Net.HttpStatusCode.NotFound;
            }
            else if (!files.Any())
            {
                profileResults.Results = "No Files To Move";
                profileResults.Status = "Completed";
            }
            else
            {
                MoveToFolder = MoveToFolder.TrimEnd('\\');
                var filesMoved = new List<string>();
                foreach (var file in files)
                {
                    // Only the file name and extension are kept. For example, "C:\in\a.txt" with
                    // MoveToFolder "D:\out\" becomes "D:\out\a.txt", because the TrimEnd above
                    // avoids a doubled separator.
                    var destination = MoveToFolder + "\\" + Path.GetFileName(file);
                    File.Move(file, destination);
                    filesMoved.Add(destination);
                }
                profileResults.Results = JsonConvert.SerializeObject(filesMoved);
            }

            return profileResults;
        }



        /// <summary>
        /// On failure the exception text replaces Message, Results becomes empty and Status becomes
        /// "Error". Code stays 200 in both cases.
        /// </summary>
        public static TransferHealthMessage DiskSpace(int clientId)
        {
            var driveResults = new TransferHealthMessage
            {
                ClientId = clientId,
                Code = 200,
                ProfileId = -1,
                Message = "ShowDrivesResults",
                MessageDate = DateTime.UtcNow,
                Results = "None",
                Status = "Informative"
            };

            try
            {
                var drives = MachineHelper.GetDrives();
                driveResults.Results = JsonConvert.SerializeObject(drives);
                return driveResults;
            }
            catch (Exception ex)
            {
                driveResults.Results = "";
                driveResults.Message = ex.Message;
                driveResults.Status = "Error";
                return driveResults;
            }
        }

        /// <summary>
        /// Returns the service log text in Results. The helper signals failure by returning the
        /// word "Error" in any letter case, which is reported as Status "Error" while Results stays
        /// "None".
        /// </summary>
        public static TransferHealthMessage ServiceLog(int clientId)
        {
            var serviceResults = new TransferHealthMessage
            {
                ClientId = clientId,
                Code = 200,
                ProfileId = -1,
                Message = "ServiceLog",
                MessageDate = DateTime.UtcNow,
                Results = "None",
                Status = "Informative"
            };

            try
            {
                var logText = FileHelper.UploadLogFile();
                // If the helper returns null, this Equals call throws, and the catch below turns
                // that into an error message.
                if(logText.Equals("Error",StringComparison.OrdinalIgnoreCase))
                {
                    serviceResults.Status = "Error";
                    serviceResults.Message = "Unable to get the log file.";
                }
                else
                {
                    serviceResults.Results = logText;
                }
                return serviceResults;
            }
            catch (Exception ex)
            {
                serviceResults.Results = "";
                serviceResults.Message = ex.Message;
                serviceResults.Status = "Error";
                return serviceResults;
            }
        }

        /// <summary>
        /// Same pattern as DiskSpace: the serialized machine details go in Results, and any
        /// exception becomes Message with Status "Error".
        /// </summary>
        public static TransferHealthMessage MachineInfo(int clientId)
        {
            var machineResults = new TransferHealthMessage
            {
                ClientId = clientId,
                Code = 200,
                ProfileId = -1,
                Message = "ShowMachineResults",
                MessageDate = DateTime.UtcNow,
                Results = "None",
                Status = "Informative"
            };

            try
            {
                var machine = MachineHelper.GetMachineInfo();
                machineResults.Results = JsonConvert.SerializeObject(machine);
                return machineResults;
            }
            catch (Exception ex)
            {
                machineResults.Results = "";
                machineResults.Message = ex.Message;
                machineResults.Status = "Error";
                return machineResults;
            }
        }


        /// <summary>
        /// Builds one Tree from two sources: the upload folder listed under the "Upload" label, and
        /// the profile's folder listed under "Profile". The profile tree's roots are appended to
        /// the upload tree, so the upload roots come first.
        /// </summary>
        public static TransferHealthMessage ShowDirectories(string upload, LocalProfile profile)
        {
            var directoryResults = new TransferHealthMessage
            {
                ClientId = profile.ClientId,
                Code = 200,
                ProfileId = profile.Id,
                Message = "ShowDirectoryResults",
                MessageDate = DateTime.UtcNow,
                Results = "None",
                Status = "Completed"
            };

            if (!Directory.Exists(upload))
            {
                directoryResults.Results = "Directory does not exist " + upload;
                directoryResults.Status = "Error";
                directoryResults.Code = (int)System.Net.HttpStatusCode.NotFound;
            }
            else
            {
                var queueDirectories = FileHelper.ListDirectories("Upload", "*", new string[] { upload });
                // The profile is looked up again by Id in CoreService.localProfiles rather than
                // using the passed object's path. Failures in that lookup are logged there and
                // leave the Tree it started with.
                var profileDirectories = ShowProfileDirectories(profile.Id);
                queueDirectories.Roots.AddRange(profileDirectories.Roots);
                directoryResults.Results = JsonConvert.SerializeObject(queueDirectories);
            }

            return directoryResults;
        }

        /// <summary>
        /// Resolves the profile folder from PathName plus FileDynamicSubFolder and passes it
        /// through Helper.Transform before listing it. Any exception, including a
        /// NullReferenceException when no profile has this Id, is logged and the freshly created
        /// Tree is returned.
        /// </summary>
        private static Tree ShowProfileDirectories(int profileId)
        {
            var profileDirectories = new Tree();
            try
            {
                var profile = CoreService.localProfiles.FirstOrDefault(x => x.Id == profileId);
                string folder = profile.PathName;

                // The subfolder is skipped only for exactly "" or "None", compared
                // case-sensitively. For example, PathName "D:\data\" with subfolder "in" gives
                // "D:\data\in".
                if (profile.FileDynamicSubFolder != "" && profile.FileDynamicSubFolder != "None")
                {
                    folder = folder.TrimEnd('\\');
                    folder = folder + "\\" + profile.FileDynamicSubFolder;
                }
                var transformedFolder = Helper.Transform(folder);

                /* Check if impersonation is required */
                if (!string.Equals(profile.PathUserName, "NONE", StringComparison.OrdinalIgnoreCase) && !string.Equals(profile.PathUserName, "", StringComparison.OrdinalIgnoreCase))
                {
                    // Disposing the Impersonator at the end of the using block ends the
                    // impersonation, so only the listing runs under the profile's credentials.
                    using (new Impersonator(profile.PathDomain, profile.PathUserName, profile.PathPassword))
                    {
                        profileDirectories = FileHelper.ListDirectories("Profile", "*", new string[] { transformedFolder });
                    }
                }
                else
                {
                    profileDirectories = FileHelper.ListDirectories("Profile", "*", new string[] { transformedFolder });
                }
            }
            catch (Exception ex)
            {
                Helper.Logger.Error(ex, "Error getting the profile directories");
            }
            return profileDirectories;

        }

        /// <summary>
        /// The string returned by FileHelper.CreateDirectory is passed through as Results. On an
        /// exception, its message goes into Results rather than Message, Status becomes "Error" and
        /// Code stays 200.
        /// </summary>
        public static TransferHealthMessage CreateFolder(string folderPath, LocalProfile localProfile)
        {
            var showResults = new TransferHealthMessage
            {
                ClientId = localProfile.ClientId,
                Code = 200,
                ProfileId = localProfile.Id,
                Message = "FolderCreateResults",
                MessageDate = DateTime.UtcNow,
                Results = "None",
                Status = "Informative"
            };

            try
            {
                string result;
                /* Check if impersonation is required */
                if (!string.Equals(localProfile.PathUserName, "NONE", StringComparison.OrdinalIgnoreCase) && !string.Equals(localProfile.PathUserName, "", StringComparison.OrdinalIgnoreCase))
                {
                    using (new Impersonator(localProfile.PathDomain, localProfile.PathUserName, localProfile.PathPassword))
                    {
                        result = FileHelper.CreateDirectory(folderPath);
                    }
                }
                else
                {
                    result = FileHelper.CreateDirectory(folderPath);
                }
                showResults.Results = result;
                return showResults;

            }
            catch (Exception ex)
            {
                showResults.Results =  ex.Message; 
                showResults.Status = "Error";
                return showResults;
            }
        }
        /// <summary>
        /// Mirrors CreateFolder but deletes the folder through FileHelper.DeleteDirectory and
        /// reports that helper's string as Results.
        /// </summary>
        public static TransferHealthMessage DeleteFolder(string folderPath, LocalProfile localProfile)
        {
            var showResults = new TransferHealthMessage
            {
                ClientId = localProfile.ClientId,
                Code = 200,
                ProfileId = localProfile.Id,
                Message = "FolderDeleteResults",
                MessageDate = DateTime.UtcNow,
                Results = "None",
                Status = "Informative"
            };

            try
            {
                string result ;
                /* Check if impersonation is required */
                if (!string.Equals(localProfile.PathUserName, "NONE", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(localProfile.PathUserName))
                {
                    // This check uses IsNullOrEmpty, so a null user name runs the delete without
                    // impersonation. The other methods compare against "" and so take the
                    // impersonation branch for null.
                    using (new Impersonator(localProfile.PathDomain, localProfile.PathUserName, localProfile.PathPassword))
                    {
                        result = FileHelper.DeleteDirectory(folderPath);
                    }
                }
                else
                {
                    result = FileHelper.DeleteDirectory(folderPath);
                }
                showResults.Results = result;
                return showResults;

            }
            catch (Exception ex)
            {
                showResults.Results = ex.Message;
                showResults.Status = "Error";
                return showResults;
            }
        }

        /// <summary>
        /// Lists the top-level files of a given folder through returnFiles, tagged with the
        /// profile's client and profile ids. No impersonation is used here.
        /// </summary>
        public static TransferHealthMessage ShowUploadFiles(string upload, LocalProfile profile)
        {
            var fileResults = new TransferHealthMessage
            {
                ClientId = profile.ClientId,
                Code = 200,
                ProfileId = profile.Id,
                Message = "ShowFileResults",
                MessageDate = DateTime.UtcNow,
                Results = "None",
                Status = "Completed"
            };

            if (!Directory.Exists(upload))
            {
                fileResults.Results = "Directory does not exist " + upload;
                fileResults.Status = "Error";
                fileResults.Code = (int)System.Net.HttpStatusCode.NotFound;
            }

            else
            {
                // returnFiles is not wrapped in a try, so an error from GetFiles, such as access
                // denied, propagates to the caller.
                fileResults.Results = JsonConvert.SerializeObject(returnFiles(upload));
            }
            return fileResults;
        }

        /// <summary>
        /// Resolves the folder the same way as the private ShowProfileDirectories, but joins it
        /// with Path.Combine. Any exception is returned as Results with Status "Error", and Code
        /// stays 200.
        /// </summary>
        public static TransferHealthMessage ShowProfileFiles(LocalProfile profile)
        {
            var fileResults = new TransferHealthMessage
            {
                ClientId = profile.ClientId,
                Code = 200,
                ProfileId = profile.Id,
                Message = "ShowFileResults",
                MessageDate = DateTime.UtcNow,
                Results = "None",
                Status = "Completed"
            };

            try
            {
                var localProfiles = CoreService.localProfiles.Where(x => x.Id == profile.Id).ToList();
                // First throws InvalidOperationException when no profile has this Id, which lands
                // in the catch below with that message as Results.
                string folder = localProfiles.First().PathName;

                if (localProfiles.First().FileDynamicSubFolder != "" && localProfiles.First().FileDynamicSubFolder != "None")
                {
                    folder = folder.TrimEnd('\\');
                    // Path.Combine returns the second part alone when it is rooted, so a subfolder
                    // value like "E:\x" replaces the profile path entirely. "D:\data" with "in"
                    // gives "D:\data\in".
                    folder = Path.Combine(folder, localProfiles.First().FileDynamicSubFolder);
                }

                var transformedFolder = Helper.Transform(folder);

                if (localProfiles.Any())
                {
                    /* Check if impersonation is required */
                    if (!string.Equals(localProfiles.First().PathUserName, "NONE", StringComparison.OrdinalIgnoreCase) && !string.Equals(localProfiles.First().PathUserName, "", StringComparison.OrdinalIgnoreCase))
                    {
                        using (new Impersonator(localProfiles.First().PathDomain, localProfiles.First().PathUserName, localProfiles.First().PathPassword))
                        {
                            fileResults.Results = JsonConvert.SerializeObject(returnFiles(transformedFolder));
                        }
                    }
                    else
                    {
                        fileResults.Results = JsonConvert.SerializeObject(returnFiles(transformedFolder));
                    }
                }
            }
            catch (Exception ex)
            {
                fileResults.Results = ex.Message;
                fileResults.Status = "Error";
            }

            return fileResults;
        }

        private static List<FileInfoDTO> returnFiles(string pathName)
        {
            var uploadDirectory = new DirectoryInfo(pathName);
            var uploadFiles = uploadDirectory.GetFiles().ToList();
            var uploadFilesDTO = new List<FileInfoDTO>();

            foreach (var file in uploadFiles)
            {
                try
                {
                    var dto = new FileInfoDTO
                    {
                        Extension = file.Extension,
                        FileCreated = file.CreationTimeUtc,
                        FileModified = file.LastWriteTimeUtc,
                        FileName = file.Name,
                        FilePath = file.FullName,
                        Length = file.Length
                    };

                    uploadFilesDTO.Add(dto);

                }
                catch { }
            }
            return uploadFilesDTO;
        }

        /* Move the files to the upload directory */
        public static async Task<TransferHealthMessage> MoveFiles(IProgress<LogEntry> progress, List<string> sourceFiles, string destinationFolder, bool Move, LocalProfile localProfile, bool tempDirectory, bool profileFolder)
        {
            // Impersonation happens only when profileFolder is true and a user name is set. Status
            // is always "Completed" because per-file failures are only logged, so a source file
            // missing from Results was absent, failed or was skipped. Errors while creating the
            // destination folders are not caught here.
            var queueResults = new TransferHealthMessage
            {
                ClientId = localProfile.ClientId,
                Code = 200,
                ProfileId = localProfile.Id,
                Message = "MoveResults",
                MessageDate = DateTime.UtcNow,
                Results = "None",
                Status = "Completed"
            };

            List<string> filesMoved;

            /* Check if impersonation is required */
            if (!string.Equals(localProfile.PathUserName, "NONE", StringComparison.OrdinalIgnoreCase) && !string.Equals(localProfile.PathUserName, "", StringComparison.OrdinalIgnoreCase) && profileFolder != false)
            {
                // The awaited call runs inside the using block, so the Impersonator is disposed
                // only after all files have been handled.
                using (new Impersonator(localProfile.PathDomain, localProfile.PathUserName, localProfile.PathPassword))
                {
                    filesMoved = await MoveFilesImpersonate(progress, sourceFiles, destinationFolder, Move, tempDirectory, profileFolder, localProfile);
                }
            }
            else
            {
                filesMoved = await MoveFilesImpersonate(progress, sourceFiles, destinationFolder, Move, tempDirectory, profileFolder, localProfile);
            }

            queueResults.Results = JsonConvert.SerializeObject(filesMoved);
            queueResults.Status = "Completed";

            return queueResults;

        }

        /// <summary>
        /// Creates destinationFolder if needed, optionally switches into a new time-stamped
        /// subfolder, then moves or copies each existing source file there. Each file has its own
        /// try, so one failure does not stop the rest.
        /// </summary>
        private static async Task<List<string>> MoveFilesImpersonate(IProgress<LogEntry> progress, List<string> sourceFiles, string destinationFolder, bool Move, bool tempDirectory, bool profileFolder, LocalProfile localProfile)
        {
            var filesMoved = new List<string>();

            if (!Directory.Exists(destinationFolder))
            {
                Directory.CreateDirectory(destinationFolder);
            }

            // The timestamp subfolder uses the same 12-digit ddMMyyHHmmss form as MoveQueue, and
            // every file in this call goes into it.
            if (tempDirectory)
            {
                destinationFolder = destinationFolder.TrimEnd('\\');
                string archiveFolder = Path.Combine(destinationFolder, DateTime.UtcNow.ToString("ddMMyyHHmmss"));
                Directory.CreateDirectory(archiveFolder);
                destinationFolder = archiveFolder;
            }

            foreach (string file in sourceFiles)
            {
                try
                {
                    // Source paths that don't exist are skipped without logging and do not appear
                    // in the returned list.
                    if (File.Exists(file))
                    {
                        var filename = Path.GetFileNameWithoutExtension(file);
                        var extension = Path.GetExtension(file);
                        // Any text from "_(FT" onward in the name is dropped before the extension
                        // is added back. For example, "report_(FT12).csv" gives pos 6 and becomes
                        // "report.csv". A name that starts with the marker has pos 0 and keeps its
                        // name unchanged.
                        int pos = filename.IndexOf("_(FT");
                        if (pos > 0)
                        {
                            filename = filename.Substring(0, pos);
                        }
                        filename = filename + extension;
                        destinationFolder = destinationFolder.TrimEnd('\\');
                        string destinationFile = Path.Combine(destinationFolder, filename);

                        if (Move)
                        {
                            Helper.Logger.Information("Moving file from " + file + " to " + destinationFile);
                            File.Move(file, destinationFile);
                        }
                        else
                        {
                            Helper.Logger.Information("Copying file from " + file + " to " + destinationFile);
                            // Copy is called with overwrite false, so an existing destination file
                            // throws. The catch below logs it, and that file is not listed.
                            File.Copy(file, destinationFile, false);
                        }
                        filesMoved.Add(destinationFile);

                        // The destination is added to the list before registration, so a file
                        // whose RegisterFile call throws is still reported as moved. Registration
                        // happens only when the target is not a profile folder.
                        if (!profileFolder)
                        {
                            var fi = new FileInfo(destinationFile);
                            await UploadFiles.RegisterFile(progress, fi, localProfile, fi);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Helper.Logger.Error(ex, "Unable to copy or delete the file");
                }
            }
            return filesMoved;
        }

        /// <summary>
        /// Uses the same impersonation rule as MoveFiles. Results lists the paths actually deleted.
        /// The outer catch only sees exceptions that escape the helper or the impersonation setup,
        /// and reports them with Code 500.
        /// </summary>
        public static TransferHealthMessage DeleteFiles(List<string> sourceFiles, LocalProfile localProfile, bool profileFolder)
        {
            var deleteResults = new TransferHealthMessage
            {
                ClientId = localProfile.ClientId,
                Code = 200,
                ProfileId = localProfile.Id,
                Message = "DeleteResults",
                MessageDate = DateTime.UtcNow,
                Results = "None",
                Status = "Completed"
            };

            try
            {
                List<string> filesDeleted;

                /* Check if impersonation is required  */
                if (!string.Equals(localProfile.PathUserName, "NONE", StringComparison.OrdinalIgnoreCase) && !string.Equals(localProfile.PathUserName, "", StringComparison.OrdinalIgnoreCase) && profileFolder != false)
                {
                    using (new Impersonator(localProfile.PathDomain, localProfile.PathUserName, localProfile.PathPassword))
                    {
                        filesDeleted = DeleteFilesImpersonate(sourceFiles);
                    }
                }
                else
                {
                    filesDeleted = DeleteFilesImpersonate(sourceFiles);
                }
                deleteResults.Results = JsonConvert.SerializeObject(filesDeleted);
                deleteResults.Status = "Completed";
            }
            catch (Exception ex)
            {
                Helper.Logger.Error(ex, "Error deleting files ");
                deleteResults.Results = ex.Message;
                deleteResults.Status = "Error";
                deleteResults.Code = (int)System.Net.HttpStatusCode.InternalServerError;
            }

            return deleteResults;

        }

        /// <summary>
        /// Deletes only files that exist and lists those. A missing path is ignored, and a failed
        /// delete is logged per file without stopping the loop.
        /// </summary>
        private static List<string> DeleteFilesImpersonate(List<string> sourceFiles)
        {
            var filesDeleted = new List<string>();
            foreach (var file in sourceFiles)
            {
                try
                {
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                        filesDeleted.Add(file);
                    }
                }
                catch (Exception ex)
                {
                    Helper.Logger.Error(ex, "Error deleting a file " + file);
                }
            }
            return filesDeleted;
        }

        /// <summary>
        /// Creates the client's working directory and a subfolder for each profile. For profiles
        /// with TransferType "DIRECT" (any case), it also creates a watched "DirectUpload" folder.
        /// It returns "Completed" even if some profiles failed, and "Error" only when something
        /// outside the per-profile try throws. Nothing happens when WorkingDirectory is null or
        /// empty.
        /// </summary>
        public static async Task<string> InitaliseWorkingFolders()
        {
            try
            {
                /* Initilaise the main folder */

                if (!string.IsNullOrEmpty(CoreService.localClient.WorkingDirectory))
                {
                    string workingPath = CoreService.localClient.WorkingDirectory.TrimEnd('\\');
                    Directory.CreateDirectory(workingPath);
                    if (CoreService.localProfiles != null)
                    {
                        foreach (var profile in CoreService.localProfiles)
                        {
                            try
                            {
                                // The folder name is the profile Id, an underscore and the Title.
                                // For example, Id 7 and Title "Sales" give "7_Sales". A Title with
                                // characters not allowed in paths throws, and the per-profile
                                // catch handles it.
                                string profileFolder = Path.Combine(workingPath, profile.Id.ToString() + "_" + profile.Title);
                                Directory.CreateDirectory(profileFolder);

                                if (string.Equals(profile.TransferType, "DIRECT", StringComparison.OrdinalIgnoreCase))
                                {
                                    string uploadFolder = Path.Combine(profileFolder, "DirectUpload");
                                    Directory.CreateDirectory(uploadFolder);
                                    // A new watcher is made on each call and not stored in this
                                    // class. With the default settings it watches all file names
                                    // in this folder only, not its subfolders.
                                    var watcher = new FileSystemWatcher();
                                    watcher.Path = uploadFolder;
                                    watcher.Created += FileSystemWatcher_Created;
                                    Console.WriteLine("Folder watcher initialised " + profileFolder);
                                    await Helper.Log("Folder watcher initialised  " + profileFolder, Helper.ErrorType.Info, ErrorCodes.OK, CoreService.localClient.Id, -1);
                                    // Events are enabled only after the handler is attached and
                                    // the log call has finished, so no Created event can arrive
                                    // before then.
                                    watcher.EnableRaisingEvents = true;
                                }
                            }
                            catch (Exception)
                            {
                                // The error is logged and the loop moves on to the next profile.
                                // The message names the profile's PathName, not the working folder
                                // that failed.
                                await Helper.Log("Error initialising working folder " + profile.PathName, Helper.ErrorType.ServerInfo, ErrorCodes.OK, CoreService.localClient.Id, profile.Id);
                            }
                        }
                    }
                }
                return "Completed";
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error initialising working folder");
                await Helper.Log("Error initialising working folder " + ex.Message, Helper.ErrorType.ServerInfo, ErrorCodes.OK, CoreService.localClient.Id, -1);
                return "Error";
            }
        }

        /// <summary>
        /// Handles each file created in a DirectUpload folder by passing its full path and name to
        /// CoreService.DirectUpload. The whole body is in a try because exceptions from an async
        /// void handler cannot be observed by the watcher that raised the event. The File.Exists
        /// check covers a file removed again before the handler ran.
        /// </summary>
        public async static void FileSystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            try 
            {
                if (File.Exists(e.FullPath))
                {
                    // Progress captures the current SynchronizationContext. On a watcher thread
                    // there usually is none, so the callbacks run on the thread pool and console
                    // lines may appear out of order.
                    var progress = new Progress<LogEntry>(msg =>
                    {
                        Console.WriteLine(msg.Message);
                    });
                    await CoreService.DirectUpload(progress, e.FullPath, e.Name);

                }
                else
                {
                    Console.WriteLine("Error file watcher");
                    await Helper.Log("Error getting file " + e.FullPath, Helper.ErrorType.Info, ErrorCodes.OK, CoreService.localClient.Id, -1); // so we can see file
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error running file watcher");
                await Helper.Log("Error running filewatch " + e.FullPath + " " + ex.Message, Helper.ErrorType.Info, ErrorCodes.OK, CoreService.localClient.Id, -1);// need this on the server log to see output via monitor service
            }
        }
    }
}
