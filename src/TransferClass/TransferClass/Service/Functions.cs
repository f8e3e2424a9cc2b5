/*
 * Looks up this machine's client by its key and the client's profiles by id, through ApiClient;
 * each returns null when the server answers 404.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TransferClass.Models;

namespace TransferClass.Service
{
    public static class Functions
    {
        /// <summary>
        /// Null when the server knows no client with that key.
        /// </summary>
        public static Task<LocalClient> GetClientByKeyAsync(string key)
        {
            // Escaping keeps characters such as "&" or "+" in the key from breaking the query
            // string.
            return ApiClient.GetAsync<LocalClient>("api/clients?key=" + Uri.EscapeDataString(key));
        }

        public static Task<List<LocalProfile>> GetProfilesAsync(int clientId)
        {
            return ApiClient.GetAsync<List<LocalProfile>>("api/profiles?clientId=" + clientId);
        }
    }
}
