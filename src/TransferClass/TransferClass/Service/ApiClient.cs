/*
 * Sends HTTP requests to the transfer server and turns JSON replies into objects. Every call reads
 * the server address and the bearer token at send time from ServiceSettings, so Authenticate.Login
 * must succeed first or requests go out with an empty token. GetAsync and PostAsync both go
 * through SendAsync, which maps 404 to null; the typed calls then return default(T), null for
 * classes. One shared HttpClient serves every request.
 */
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace TransferClass.Service
{
    /// <summary>
    /// Calls the transfer server at ServiceUrl plus serviceVirtualDirectory with the stored token.
    /// </summary>
    internal static class ApiClient
    {
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Returns the answer's body, or null when the server answers 404; other failures throw.
        /// </summary>
        public static async Task<string> SendAsync(HttpMethod method, string path, HttpContent content = null)
        {
            var cluster = ServiceSettings.instanceSettings.ClusterDetails;
            // Only the end is trimmed, so the slash between the two parts must be in one of them:
            // "x/" plus "svc/" gives "x/svc", then "x/svc/api/log".
            var address = (cluster.ServiceUrl + cluster.serviceVirtualDirectory).TrimEnd('/') + "/" + path;
            using (var request = new HttpRequestMessage(method, address) { Content = content })
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", ServiceSettings.clusterStore.AuthenticationId);
                using (var response = await client.SendAsync(request))
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        return null;
                    }
                    // Any other non-success status throws HttpRequestException here.
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStringAsync();
                }
            }
        }

        public static async Task<T> GetAsync<T>(string path)
        {
            var body = await SendAsync(HttpMethod.Get, path);
            return body == null ? default(T) : JsonConvert.DeserializeObject<T>(body);
        }

        public static async Task<T> PostAsync<T>(string path, object value)
        {
            // The value is sent as UTF-8 JSON serialised by Newtonsoft.
            var body = await SendAsync(HttpMethod.Post, path, new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json"));
            return body == null ? default(T) : JsonConvert.DeserializeObject<T>(body);
        }
    }
}
