using System;
using System.IO;
using System.Linq;
using TransferAPI.Models;
using TransferClass.Service;

namespace TransferClass.Helpers
{
    public static class FileHelper
    {
        /// <summary>
        /// Where App.config's file sink writes, relative to the current folder.
        /// </summary>
        public static string logFolder = "Logs";

        /// <summary>
        /// One root per existing path, each with its sub-folders that match pattern, all levels down.
        /// </summary>
        public static Tree ListDirectories(string type, string pattern, string[] paths)
        {
            var tree = new Tree();
            foreach (var path in paths.Where(Directory.Exists))
            {
                tree.Roots.Add(ListNode(type, pattern, new DirectoryInfo(path)));
            }
            return tree;
        }

        private static Node ListNode(string type, string pattern, DirectoryInfo directory)
        {
            return new Node
            {
                Name = directory.Name,
                Path = directory.FullName,
                Type = type,
                Children = directory.GetDirectories(pattern).Select(x => ListNode(type, pattern, x)).ToList()
            };
        }

        public static string CreateDirectory(string path)
        {
            if (Directory.Exists(path))
            {
                return "Directory already exists " + path;
            }
            Directory.CreateDirectory(path);
            return "Directory created " + path;
        }

        /// <summary>
        /// Throws for a path equal to or inside one of CoreService.systemPaths.
        /// </summary>
        public static string DeleteDirectory(string path)
        {
            var fullPath = Path.GetFullPath(path).TrimEnd('\\', '/');
            foreach (var systemPath in CoreService.systemPaths.Where(x => !string.IsNullOrEmpty(x)))
            {
                var fullSystemPath = Path.GetFullPath(systemPath).TrimEnd('\\', '/');
                if (string.Equals(fullPath, fullSystemPath, StringComparison.OrdinalIgnoreCase) || fullPath.StartsWith(fullSystemPath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                {
                    throw new UnauthorizedAccessException("Refused to delete the system path " + path);
                }
            }
            if (!Directory.Exists(path))
            {
                return "Directory does not exist " + path;
            }
            Directory.Delete(path, true);
            return "Directory deleted " + path;
        }

        /// <summary>
        /// The text of the newest log file, read while the logger may still be writing it, or "Error".
        /// </summary>
        public static string UploadLogFile()
        {
            try
            {
                var newest = new DirectoryInfo(logFolder).GetFiles().OrderByDescending(x => x.LastWriteTimeUtc).First();
                using (var stream = new FileStream(newest.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(stream))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Helper.Logger.Error(ex, "Unable to read the log file");
                return "Error";
            }
        }
    }
}
