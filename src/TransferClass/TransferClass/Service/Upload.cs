using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TransferClass.Models;

namespace TransferClass.Service
{
    public static class Upload
    {
        /// <summary>
        /// The server's transfers of a client in one status; profileId -1 takes every profile.
        /// </summary>
        public static Task<List<TransferLocal>> GetTransferLocalByStatusAsync(int clientId, int profileId, string status)
        {
            return ApiClient.GetAsync<List<TransferLocal>>("api/transfers?clientId=" + clientId + "&profileId=" + profileId + "&status=" + Uri.EscapeDataString(status));
        }
    }
}
