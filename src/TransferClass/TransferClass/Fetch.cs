/*
 * Copies files from a profile's source folder, or from each of its listed sub-folders, into one
 * staging folder per profile under a process path, and returns what was staged. FetchbyPath
 * chooses whether to run under an Impersonator built from the profile's path credentials, then
 * hands off to FetchbyPathbyUser. That method resolves each candidate folder, skips duplicates and
 * missing folders, and clones the profile with the resolved path. It then passes the clone to
 * FetchFiles.GetFiles and then FetchFiles.TransferFiles. Progress goes to the supplied reporter,
 * and an exception in one folder is reported without stopping the others.
 */
using Serilog;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using TransferClass.Models;
using System.Threading.Tasks;
namespace TransferClass
{
    public static class Fetch
    {
        public static async Task<List<string>> FetchbyPath(IProgress<LogEntry> progress, LocalProfile localProfile, string processPath)
        {
            var filesCaptured = new List<string>();
            // Credentials are used unless the user name is "NONE" in any case or empty; a null
            // user name fails both checks and takes the impersonation branch.
            if (!string.Equals(localProfile.PathUserName, "NONE", StringComparison.OrdinalIgnoreCase) && !string.Equals(localProfile.PathUserName, "", StringComparison.OrdinalIgnoreCase))
            {
                // The Impersonator is disposed only after the awaited fetch returns, so the whole
                // fetch runs inside its scope.
                using (new Impersonator(localProfile.PathDomain, localProfile.PathUserName, localProfile.PathPassword))
                {
                    filesCaptured = await FetchbyPathbyUser(progress, localProfile, processPath);
                }
            }
            else
            {
                filesCaptured = await FetchbyPathbyUser(progress, localProfile, processPath);
            }
            return filesCaptured;


        }
        /// <summary>
        /// Returns the files staged from every sub-folder that was fetched.
        /// </summary>
        private static async Task<List<string>> FetchbyPathbyUser(IProgress<LogEntry> progress, LocalProfile transferDetails, string processPath)
        {
            // The loop below runs once per entry in dynamicSubDirectories, and filePaths records
            // each path already fetched.
            var filesCaptured = new List<string>();
            var dynamicSubDirectories = new List<string>();
            var isDynamicFolder = false;
            // Here only an exact "" or "None" means no sub-folders; anything else is split on
            // commas and pipes, so "A,B|C" gives three entries.
            if (transferDetails.FileDynamicSubFolder != "" && transferDetails.FileDynamicSubFolder != "None")
            {
                char[] delimiters = new char[] { ',', '|' };
                dynamicSubDirectories = transferDetails.FileDynamicSubFolder.Split(delimiters).ToList();
                isDynamicFolder = true;
            }
            else
            {
                // A single empty entry makes the loop run once against the base path.
                dynamicSubDirectories.Add("");
            }
            var filePaths = new List<string>();
            var noPathExists = true;
            foreach (var dynamicSubFolder in dynamicSubDirectories)
            {
                try
                {
                    var unformattedPath = transferDetails.PathName;
                    // Empty entries, such as the middle of "A,,B", and "None" in any case fall
                    // back to the base path; otherwise the trailing backslash is trimmed so
                    // "D:\In\" plus "A" becomes "D:\In\A".
                    if (!String.IsNullOrEmpty(dynamicSubFolder) && !string.Equals(dynamicSubFolder, "None", StringComparison.OrdinalIgnoreCase))
                    {
                        unformattedPath = unformattedPath.TrimEnd('\\');
                        unformattedPath = unformattedPath + "\\" + dynamicSubFolder;
                    }
                    // The forms returned by Helper.Transform are the ones compared, checked,
                    // cloned and logged.
                    var path = Helper.Transform(unformattedPath);
                    var subFolder = Helper.Transform(dynamicSubFolder);

                    // The comparison ignores case, so a list like "A,a" fetches that folder once
                    // and reports the second as already processed.
                    var pathFound = filePaths.Any(x => string.Equals(x, path, StringComparison.OrdinalIgnoreCase));
                    if (!pathFound)
                    {
                        // A missing dynamic folder is just skipped; a missing base folder is
                        // created, but either way the iteration ends, because a new folder holds
                        // nothing to fetch.
                        if (!Directory.Exists(path))
                        {
                            progress.Report(new LogEntry { Index = 1, level = 1, Message = "No Path Exists " + path });
                            if (isDynamicFolder)
                            {
                                continue; // if folder is dynamic this constitutes no files copied
                            }
                            else
                            {
                                try
                                {
                                    Directory.CreateDirectory(path);
                                    Helper.Logger.Debug("Created path " + path);
                                    continue; // did not exist so no files captured.
                                }
                                catch
                                {
                                    progress.Report(new LogEntry { Index = 1, level = 1, Message = "Attempted to create path and failed " + path });
                                    Helper.Logger.Debug("Attempted to create path and failed " + path);
                                    continue;
                                }
                            }
                        }
                        // Cleared only once an existing folder is reached, so skipped or newly
                        // created folders leave it set.
                        noPathExists = false;
                        filePaths.Add(path);
                        // Copies every profile field but swaps in the resolved path and
                        // transformed sub-folder name, so the file calls see this one folder.
                        var fetchDetails = new LocalProfile
                        {
                            BlackList = transferDetails.BlackList,
                            ClientId = transferDetails.ClientId,
                            CompressFile = transferDetails.CompressFile,
                            DeleteDays = transferDetails.DeleteDays,
                            Description = transferDetails.Description,
                            Enabled = transferDetails.Enabled,
                            EncryptFile = transferDetails.EncryptFile,
                            FileDayAgeLimit = transferDetails.FileDayAgeLimit,
                            FileDynamicSubFolder = subFolder,
                            FileExtension = transferDetails.FileExtension,
                            FileNameFilter = transferDetails.FileNameFilter,
                            FileSizeLimit = transferDetails.FileSizeLimit,
                            Id = transferDetails.Id,
                            PathDomain = transferDetails.PathDomain,
                            PathName = path,
                            PathPassword = transferDetails.PathPassword,
                            PathUserName = transferDetails.PathUserName,
                            ServerId = transferDetails.ServerId,
                            Title = transferDetails.Title,
                            TransferType = transferDetails.TransferType,
                            WhiteList = transferDetails.WhiteList

                        };
                        progress.Report(new LogEntry { Index = 1, level = 1, Message = "Getting files for: " + fetchDetails.PathName });

                        var files = await FetchFiles.GetFiles(fetchDetails);
                        // The staging folder depends only on the profile, so all sub-folders share
                        // it; with "C:\Proc\", Id 7 and Title "Daily" it is "C:\Proc\7_Daily".
                        processPath = processPath.TrimEnd('\\');
                        var uploadPath = processPath + "\\" + fetchDetails.Id.ToString() + "_" + fetchDetails.Title;
                        if (!Directory.Exists(uploadPath))
                        {
                            Helper.Logger.Debug("Creating upload directory " + uploadPath);
                            progress.Report(new LogEntry { Index = 1, level = 1, Message = "Creating upload directory " + uploadPath });
                            Directory.CreateDirectory(uploadPath);
                        }

                        // Results from each folder are appended to those of earlier folders.
                        filesCaptured.AddRange(await FetchFiles.TransferFiles(progress, files, uploadPath, fetchDetails));

                    }
                    else
                    {
                        progress.Report(new LogEntry { Index = 1, level = 1, Message = "Path Processed in previous scan " + path });
                    }
                }
                catch (Exception ex)
                {
                    // Files already captured from earlier folders are kept, and the loop moves on
                    // to the next entry.
                    progress.Report(new LogEntry { Index = 1, level = 1, Message = "Unable to fetch path by user " + ex.Message });
                }
            }
            // When no source folder existed at all, an empty list is returned.
            if (noPathExists)
            {
                return new List<string>();
            }
            return filesCaptured;
        }
    }
}
