/*
 * Gets the access token that ApiClient sends with every call, and checks that the service is
 * reachable. Login uses the OAuth client-credentials flow through IdentityModel; the stored secret
 * is protected and is opened with the same fixed key string that protected it. Login never throws:
 * every failure, including a secret that can't be unprotected, is reported at indent 1 and returns
 * the text "Error", which callers compare against. Bounce, unlike Login, lets failures from
 * ApiClient escape.
 */
using IdentityModel.Client;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using TransferClass.Helpers;
using TransferClass.Models;

namespace TransferClass.Service
{
    public static class Authenticate
    {
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Client-credentials sign-in at Authenticationurl; returns the access token, also kept in
        /// ServiceSettings.clusterStore, or "Error" after reporting why.
        /// </summary>
        public static async Task<string> Login(IProgress<LogEntry> progress, InstanceSettings settings)
        {
            try
            {
                var response = await client.RequestClientCredentialsTokenAsync(new ClientCredentialsTokenRequest
                {
                    Address = settings.ClusterDetails.Authenticationurl,
                    ClientId = settings.ClusterDetails.username,
                    ClientSecret = Encryption.Unprotect(settings.ClusterDetails.password, "ENCRYPTION_KEY_PLACEHOLDER"),
                    Scope = settings.ClusterDetails.ClientAPIName
                });
                if (response.IsError)
                {
                    progress.Report(new LogEntry { Index = 1, level = 1, Message = "Unable to authenticate " + response.Error });
                    return "Error";
                }
                // Each successful sign-in replaces the previous token.
                ServiceSettings.clusterStore.AuthenticationId = response.AccessToken;
                return response.AccessToken;
            }
            catch (Exception ex)
            {
                progress.Report(new LogEntry { Index = 1, level = 1, Message = "Unable to authenticate " + ex.Message });
                return "Error";
            }
        }

        /// <summary>
        /// Pings the service and returns its answer; throws when it can't be reached.
        /// </summary>
        public static async Task<string> Bounce(IProgress<LogEntry> progress)
        {
            progress.Report(new LogEntry { Index = 1, level = 1, Message = "Bounce " + ServiceSettings.instanceSettings.ClusterDetails.ServiceUrl });
            // A 404 reply comes back as null rather than an exception.
            return await ApiClient.SendAsync(HttpMethod.Get, "api/bounce");
        }
    }
}
