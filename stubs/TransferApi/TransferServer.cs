// Stand-in for the transfer server (the maker's server, which can't be had here).
// It serves the API the client library calls, from a ServerData held in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TransferClass.Models;

namespace TransferApi
{
    public class TransferServer
    {
        private readonly string storageFolder;
        private readonly HashSet<string> tokens = new HashSet<string>();
        private HttpListener listener;

        /// <summary>
        /// The served and stored data; lock on it when touching it while the server runs.
        /// </summary>
        public ServerData Data { get; }

        public TransferServer(ServerData data, string storageFolder)
        {
            Data = data;
            this.storageFolder = Path.GetFullPath(storageFolder);
        }

        public void Start(string prefix)
        {
            listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            _ = AcceptLoop(listener);
        }

        public void Stop()
        {
            listener?.Close();
            listener = null;
        }

        private async Task AcceptLoop(HttpListener current)
        {
            while (current.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await current.GetContextAsync();
                }
                catch
                {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                var (status, body) = Route(context.Request);
                Answer(context.Response, status, body);
            }
            catch (Exception ex)
            {
                try
                {
                    Answer(context.Response, 500, ex.Message);
                }
                catch
                {
                    // the answer could not be sent; nothing more to do
                }
            }
        }

        private static void Answer(HttpListenerResponse response, int status, object body)
        {
            string text = body as string ?? JsonConvert.SerializeObject(body);
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            response.StatusCode = status;
            response.ContentType = body is string ? "text/plain; charset=utf-8" : "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private (int, object) Route(HttpListenerRequest request)
        {
            string method = request.HttpMethod.ToUpperInvariant();
            string path = request.Url.AbsolutePath.Trim('/').ToLowerInvariant();
            string[] parts = path.Split('/');

            if (method == "POST" && path == "connect/token")
            {
                return Token(request);
            }
            if (method == "GET" && path == "api/bounce")
            {
                return (200, "Bounce from transfer server at " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            if (!Authorised(request))
            {
                return (401, "Unauthorized");
            }

            int? clientId = QueryInt(request, "clientId");
            switch (method + " " + path)
            {
                case "GET api/clients":
                    lock (Data)
                    {
                        var client = Data.Clients.FirstOrDefault(c => c.Key == request.QueryString["key"]);
                        if (client == null)
                        {
                            return (404, "Unknown client key");
                        }
                        return (200, new LocalClient
                        {
                            Id = client.Id,
                            Name = client.Name,
                            Url = client.Url,
                            WorkingDirectory = client.WorkingDirectory,
                            PollInterval = client.PollInterval
                        });
                    }
                case "GET api/profiles":
                    lock (Data)
                    {
                        var client = Data.Clients.FirstOrDefault(c => c.Id == clientId);
                        return (200, client?.Profiles.ToList() ?? new List<LocalProfile>());
                    }
                case "GET api/transfers":
                    int? profileId = QueryInt(request, "profileId");
                    string status = request.QueryString["status"];
                    lock (Data)
                    {
                        return (200, Data.Transfers
                            .Where(t => clientId == null || t.ClientId == clientId)
                            .Where(t => profileId == null || profileId == -1 || t.ProfileId == profileId)
                            .Where(t => string.IsNullOrEmpty(status) || string.Equals(t.Status, status, StringComparison.OrdinalIgnoreCase))
                            .ToList());
                    }
                case "POST api/transfers":
                    var transfer = ReadJson<TransferLocal>(request);
                    lock (Data)
                    {
                        transfer.Id = Data.Transfers.Select(t => t.Id).DefaultIfEmpty(0).Max() + 1;
                        Data.Transfers.Add(transfer);
                        return (200, transfer);
                    }
                case "GET api/commands":
                    lock (Data)
                    {
                        var pending = Data.Commands.Where(c => c.ClientId == clientId).ToList();
                        Data.Commands.RemoveAll(c => c.ClientId == clientId);
                        return (200, pending);
                    }
                case "POST api/commands":
                    var command = ReadJson<TransferCommand>(request);
                    lock (Data)
                    {
                        command.Id = Data.Commands.Select(c => c.Id).DefaultIfEmpty(0).Max() + 1;
                        Data.Commands.Add(command);
                        return (200, command);
                    }
                case "POST api/health":
                case "POST api/log":
                    var message = ReadJson<TransferHealthMessage>(request);
                    lock (Data)
                    {
                        (path == "api/health" ? Data.Health : Data.Log).Add(message);
                        return (200, message);
                    }
                case "GET api/health":
                    lock (Data)
                    {
                        return (200, Data.Health.Where(h => h.ClientId == clientId).ToList());
                    }
                case "GET api/log":
                    lock (Data)
                    {
                        return (200, Data.Log.ToList());
                    }
            }

            if (method == "POST" && parts.Length == 4 && parts[0] == "api" && parts[1] == "transfers"
                && parts[3] == "file" && int.TryParse(parts[2], out int id))
            {
                return SaveFile(request, id);
            }
            return (404, "Not found");
        }

        private (int, object) Token(HttpListenerRequest request)
        {
            var form = ParseForm(ReadText(request));
            form.TryGetValue("grant_type", out string grantType);
            form.TryGetValue("client_id", out string id);
            form.TryGetValue("client_secret", out string secret);

            string header = request.Headers["Authorization"];
            if (header != null && header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                string pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
                int colon = pair.IndexOf(':');
                if (colon >= 0)
                {
                    id = WebUtility.UrlDecode(pair.Substring(0, colon));
                    secret = WebUtility.UrlDecode(pair.Substring(colon + 1));
                }
            }

            if (grantType != "client_credentials")
            {
                return (400, new { error = "unsupported_grant_type" });
            }
            lock (Data)
            {
                if (id == null || !Data.Credentials.TryGetValue(id, out string known) || known != secret)
                {
                    return (400, new { error = "invalid_client" });
                }
                string token = Guid.NewGuid().ToString("N");
                tokens.Add(token);
                return (200, new { access_token = token, token_type = "Bearer", expires_in = 3600 });
            }
        }

        private bool Authorised(HttpListenerRequest request)
        {
            string header = request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            lock (Data)
            {
                return tokens.Contains(header.Substring(7).Trim());
            }
        }

        private (int, object) SaveFile(HttpListenerRequest request, int id)
        {
            var bytes = new MemoryStream();
            request.InputStream.CopyTo(bytes);
            lock (Data)
            {
                var transfer = Data.Transfers.FirstOrDefault(t => t.Id == id);
                if (transfer == null)
                {
                    return (404, "Unknown transfer " + id);
                }
                string folder = Path.Combine(storageFolder, transfer.ClientId.ToString(), transfer.ProfileId.ToString());
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(transfer.FileName)), bytes.ToArray());
                transfer.Status = "Completed";
                return (200, transfer);
            }
        }

        private static int? QueryInt(HttpListenerRequest request, string name)
        {
            return int.TryParse(request.QueryString[name], out int value) ? value : (int?)null;
        }

        private static string ReadText(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private static T ReadJson<T>(HttpListenerRequest request) where T : class
        {
            return JsonConvert.DeserializeObject<T>(ReadText(request))
                ?? throw new InvalidDataException("The request has no " + typeof(T).Name);
        }

        private static Dictionary<string, string> ParseForm(string body)
        {
            var form = new Dictionary<string, string>();
            foreach (string pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string key = WebUtility.UrlDecode(equals < 0 ? pair : pair.Substring(0, equals));
                form[key] = equals < 0 ? "" : WebUtility.UrlDecode(pair.Substring(equals + 1));
            }
            return form;
        }
    }
}
