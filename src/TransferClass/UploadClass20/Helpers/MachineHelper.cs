/*
 * Reports drive space and a snapshot of machine and process details. GetDrives lists the drives
 * whose sizes can be read, and GetTotalFreeSpace looks up one drive by name. GetMachineInfo fills
 * a MachineInfo and records either "Success" or the error text in its Message instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UploadClass20.Models;

namespace UploadClass20.Helpers
{
    public static class MachineHelper
    {
        public static List<MachineDriveInfo> GetDrives()
        {
            var collection = new List<MachineDriveInfo>();
            foreach (var drive in DriveInfo.GetDrives())
            {
                // Reading sizes from a drive that is not ready throws, and such drives are
                // silently left out of the list.
                try
                {
                    collection.Add(new MachineDriveInfo
                    {
                        Name = drive.Name,
                        TotalFreeSpace = drive.TotalFreeSpace,
                        TotalSize = drive.TotalSize
                    });
                }
                catch (Exception)
                {

                }
            }
            return collection;
        }
        public static long GetTotalFreeSpace(string driveName)
        {
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                // The name must match exactly, as DriveInfo names look like "C:\", so "C:" or
                // "c:\" finds nothing.
                if (drive.IsReady && drive.Name == driveName)
                {
                    return drive.TotalFreeSpace;
                }
            }
            // -1 means no ready drive had that name.
            return -1;
        }
        public static MachineInfo GetMachineInfo()
        {
            var info = new MachineInfo();
            try
            {
                // A failure at any step jumps to the catch, so fields set before it keep their
                // values and the rest stay at defaults.
                var ci = new NickStrupat.ComputerInfo();

                info.AvailablePhysicalMemory = ci.AvailablePhysicalMemory;
                info.AvailableVirtualMemory = ci.AvailableVirtualMemory;
                info.OSFullName = ci.OSFullName;
                info.OSPlatform = ci.OSPlatform;
                info.OSVersion = ci.OSVersion;
                info.TotalPhysicalMemory = ci.TotalPhysicalMemory;
                info.TotalVirtualMemory = ci.TotalVirtualMemory;


                // ApplicationMemory
                info.ApplicationMemory = GC.GetTotalMemory(forceFullCollection: true);

                // Process Details 
                using (Process proc = Process.GetCurrentProcess())
                {
                    // Private bytes, total CPU time, peak rather than current virtual size, and
                    // the start time of this process.
                    info.FullApplicationMemory = proc.PrivateMemorySize64;
                    info.ProcessorTime = proc.TotalProcessorTime;
                    info.AppVirtualMemory = proc.PeakVirtualMemorySize64;
                    info.StartTime = proc.StartTime;
                }

                // IP address
                var host = Dns.GetHostEntry(Dns.GetHostName());
                info.HostName = host.HostName;
                // Only the first IPv4 address is kept; IPAddress stays null if the host has none.
                foreach (IPAddress ip in host.AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        info.IPAddress = ip.ToString();
                        break;
                    }
                }
                info.Message = "Success";
            }
            catch (Exception e)
            {
                info.Message = "Error " + e.Message;
            }
            return info;
        }
    }
}
