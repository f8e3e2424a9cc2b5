using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using TransferClass.Models;

namespace TransferClass.Service
{
    public static class UploadFiles
    {
        /// <summary>
        /// The transfers this client knows of, in any status.
        /// </summary>
        public static List<TransferLocal> fileTransfers = new List<TransferLocal>();

        /// <summary>
        /// Records the staged file at the server as Waiting and queues the stored record.
        /// </summary>
        public static async Task<TransferLocal> RegisterFile(IProgress<LogEntry> progress, FileInfo file, LocalProfile profile, FileInfo source)
        {
            var transfer = await ApiClient.PostAsync<TransferLocal>("api/transfers", new TransferLocal
            {
                ClientId = profile.ClientId,
                ProfileId = profile.Id,
                FileName = file.Name,
                FilePath = file.FullName,
                SourcePath = source.FullName,
                Status = "Waiting"
            });
            fileTransfers.Add(transfer);
            progress.Report(new LogEntry { Index = 2, level = 1, Message = "Registered " + file.Name });
            return transfer;
        }

        /// <summary>
        /// Sends up to maxFiles Waiting transfers and returns them with their new status.
        /// </summary>
        public static async Task<List<TransferLocal>> UploadSendAsync(IProgress<LogEntry> progress, int maxFiles, int maxRetries)
        {
            var transfers = fileTransfers.Where(x => x.Status == "Waiting").Take(maxFiles).ToList();
            foreach (var transfer in transfers)
            {
                await SendAsync(progress, transfer, maxRetries);
            }
            return transfers;
        }

        /// <summary>
        /// Tries up to maxRetries times; the transfer ends Completed, or Failed after the last try.
        /// </summary>
        public static async Task SendAsync(IProgress<LogEntry> progress, TransferLocal transfer, int maxRetries)
        {
            transfer.Status = "Sending";
            for (var attempt = 1; attempt <= maxRetries; attempt++)
            {
                try
                {
                    if (await ApiClient.SendAsync(HttpMethod.Post, "api/transfers/" + transfer.Id + "/file", new ByteArrayContent(File.ReadAllBytes(transfer.FilePath))) == null)
                    {
                        throw new InvalidOperationException("The server has no transfer " + transfer.Id);
                    }
                    transfer.Status = "Completed";
                    progress.Report(new LogEntry { Index = 2, level = 1, Message = "Sent " + transfer.FileName });
                    return;
                }
                catch (Exception ex)
                {
                    progress.Report(new LogEntry { Index = 2, level = 1, Message = "Try " + attempt + " failed for " + transfer.FileName + " " + ex.Message });
                }
            }
            transfer.Status = "Failed";
        }
    }
}
