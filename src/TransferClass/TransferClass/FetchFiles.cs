/*
 * Picks the files in one profile's folder that pass its extension, name, white list, black list,
 * age and size filters, then copies each chosen file into an upload folder under a name stamped
 * with its last write time and registers the copy. Call GetFiles first and pass its list to
 * TransferFiles. Because the stamp comes from the source's last write time, an unchanged file maps
 * to a copy that already exists and is skipped, while an edited file gets a new name. A failure on
 * one file is reported through progress and the loop moves on to the next file.
 */
using DotNet.Globbing;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TransferClass.Models;
using TransferClass.Service;

namespace TransferClass
{
    public static class FetchFiles
    {
        /// <summary>
        /// Matching ignores case, so the glob "*.TXT" matches "a.txt".
        /// </summary>
        private static readonly GlobOptions globOptions = new GlobOptions { Evaluation = { CaseInsensitive = true } };

        /// <summary>
        /// The files directly in PathName that pass every filter of the profile; "", "None" or "*"
        /// means no filter, and lists are split on commas or pipes.
        /// </summary>
        public static Task<List<FileInfo>> GetFiles(LocalProfile profile)
        {
            // Extensions are compared as plain text, not as globs: "*.csv", ".csv" and "csv" all
            // trim to "csv" and match "report.CSV", whose Extension ".CSV" trims to "CSV".
            var extensions = Entries(profile.FileExtension);
            // Every name filter must match, because All is used, while one white-list match is
            // enough; an empty list passes every file because All of nothing is true.
            var nameFilter = Globs(profile.FileNameFilter);
            var whiteList = Globs(profile.WhiteList);
            var blackList = Globs(profile.BlackList);
            // GetFiles with no pattern lists only the top folder, not sub-folders. With an age
            // limit of 7, a file passes only if it was written within the last 7 days of local
            // time. The size limit is in bytes and inclusive.
            var files = new DirectoryInfo(profile.PathName).GetFiles().Where(file =>
                (!extensions.Any() || extensions.Any(x => string.Equals(x.TrimStart('*', '.'), file.Extension.TrimStart('.'), StringComparison.OrdinalIgnoreCase)))
                && nameFilter.All(x => x.IsMatch(file.Name))
                && (!whiteList.Any() || whiteList.Any(x => x.IsMatch(file.Name)))
                && !blackList.Any(x => x.IsMatch(file.Name))
                && (profile.FileDayAgeLimit <= 0 || file.LastWriteTime > DateTime.Now.AddDays(-profile.FileDayAgeLimit))
                && (profile.FileSizeLimit <= 0 || file.Length <= profile.FileSizeLimit)).ToList();
            // The work above runs synchronously; the result is only wrapped in a finished task.
            return Task.FromResult(files);
        }

        private static List<Glob> Globs(string filter)
        {
            return Entries(filter).Select(x => Glob.Parse(x, globOptions)).ToList();
        }

        /// <summary>
        /// A blank filter, "*" or "None" in any case gives an empty list, which the callers treat
        /// as no filter. Otherwise "a.txt| b.txt,,c" splits to "a.txt", "b.txt" and "c".
        /// </summary>
        private static List<string> Entries(string filter)
        {
            if (string.IsNullOrWhiteSpace(filter) || filter == "*" || string.Equals(filter, "None", StringComparison.OrdinalIgnoreCase))
            {
                return new List<string>();
            }
            return filter.Split(new[] { ',', '|' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
        }

        /// <summary>
        /// Copies each file into uploadPath as name_(FT<last write>).ext and registers the copy; a
        /// copy already there is unchanged since the last fetch and skipped. Returns the new copies.
        /// </summary>
        public static async Task<List<string>> TransferFiles(IProgress<LogEntry> progress, List<FileInfo> files, string uploadPath, LocalProfile profile)
        {
            var copied = new List<string>();
            foreach (var file in files)
            {
                try
                {
                    // "data.csv" becomes "data_(FT<14-digit yyyyMMddHHmmss of its last
                    // write>).csv" in uploadPath, joined with a backslash.
                    var copy = new FileInfo(uploadPath + "\\" + Path.GetFileNameWithoutExtension(file.Name) + "_(FT" + file.LastWriteTime.ToString("yyyyMMddHHmmss") + ")" + file.Extension);
                    // An existing copy means this source, at this last-write second, was copied
                    // before.
                    if (copy.Exists)
                    {
                        continue;
                    }
                    file.CopyTo(copy.FullName);
                    await UploadFiles.RegisterFile(progress, copy, profile, file);
                    copied.Add(copy.FullName);
                }
                catch (Exception ex)
                {
                    // The error is reported at indent 2, and the remaining files are still
                    // processed.
                    progress.Report(new LogEntry { Index = 2, level = 1, Message = "Unable to transfer " + file.FullName + " " + ex.Message });
                }
            }
            // Holds only the full paths of copies made and registered in this call.
            return copied;
        }
    }
}
