/*
 * Plain data holders: one describes a file by name, path, length, extension and creation and
 * modification times, and one is a tree whose root list starts empty.
 */
using System;
using System.Collections.Generic;

namespace TransferAPI.Models
{
    public class FileInfoDTO
    {
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public long Length { get; set; }
        public string Extension { get; set; }
        public DateTime FileCreated { get; set; }
        public DateTime FileModified { get; set; }
    }

    public class Tree
    {
        public List<Node> Roots = new List<Node>();
    }
}
