/*
 * Plain data holders for the machine snapshot: a drive's name with its free and total sizes, plus
 * memory, OS, process and network details, where Message carries "Success" or an error text.
 */
using System;

namespace UploadClass20.Models
{
    public class MachineDriveInfo
    {
        public string Name { get; set; }
        public long TotalFreeSpace { get; set; }
        public long TotalSize { get; set; }
    }
    public class MachineInfo
    {
        public ulong AvailablePhysicalMemory { get; set; }
        public ulong AvailableVirtualMemory { get; set; }
        public ulong TotalPhysicalMemory { get; set; }
        public ulong TotalVirtualMemory { get; set; }
        public string OSFullName { get; set; }
        public string OSVersion { get; set; }
        public string OSPlatform { get; set; }
        public long ApplicationMemory { get; set; }
        public long FullApplicationMemory { get; set; }
        public string Message { get; set; }
        public TimeSpan ProcessorTime { get; set; }
        /// <summary>
        /// Filled from the process's peak virtual memory size, not its current one.
        /// </summary>
        public long AppVirtualMemory { get; set; }
        public DateTime StartTime { get; set; }
        public string IPAddress { get; set; }
        public string HostName { get; set; }
    }
}
