// Stand-in for the transfer server: the clients, profiles and transfers it serves and stores.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using TransferClass.Models;

namespace TransferApi
{
    /// <summary>
    /// A client as the server knows it: its key and its profiles.
    /// </summary>
    public class ServerClient : LocalClient
    {
        public string Key { get; set; }
        public List<LocalProfile> Profiles { get; set; } = new List<LocalProfile>();
    }

    /// <summary>
    /// Everything the stand-in server serves and stores; lock on this object to touch it.
    /// </summary>
    public class ServerData
    {
        public Dictionary<string, string> Credentials { get; set; } = new Dictionary<string, string>();
        public List<ServerClient> Clients { get; set; } = new List<ServerClient>();
        public List<TransferLocal> Transfers { get; set; } = new List<TransferLocal>();
        public List<TransferCommand> Commands { get; set; } = new List<TransferCommand>();
        public List<TransferHealthMessage> Health { get; set; } = new List<TransferHealthMessage>();
        public List<TransferHealthMessage> Log { get; set; } = new List<TransferHealthMessage>();

        public static ServerData Load(string path)
        {
            return JsonConvert.DeserializeObject<ServerData>(File.ReadAllText(path)) ?? new ServerData();
        }
    }
}
