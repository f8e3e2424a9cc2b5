// Stand-in for the ComputerInfo package (not served here): the members MachineHelper reads, handed
// on to Microsoft.VisualBasic.Devices.ComputerInfo.
using System;

namespace NickStrupat
{
    public class ComputerInfo
    {
        private readonly Microsoft.VisualBasic.Devices.ComputerInfo info = new Microsoft.VisualBasic.Devices.ComputerInfo();

        public ulong AvailablePhysicalMemory => info.AvailablePhysicalMemory;
        public ulong AvailableVirtualMemory => info.AvailableVirtualMemory;
        public ulong TotalPhysicalMemory => info.TotalPhysicalMemory;
        public ulong TotalVirtualMemory => info.TotalVirtualMemory;
        public string OSFullName => info.OSFullName;
        public string OSVersion => info.OSVersion;
        public string OSPlatform => info.OSPlatform;
    }
}
