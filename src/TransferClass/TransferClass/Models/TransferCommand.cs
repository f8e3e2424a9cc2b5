using System.Collections.Generic;

namespace TransferClass.Models
{
    /// <summary>
    /// A maintenance command from the server; Command names the LocalMaintenance method to run.
    /// </summary>
    public class TransferCommand
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public int ProfileId { get; set; }
        public string Command { get; set; }
        public string Path { get; set; }
        public List<string> Files { get; set; }
        public int FileAge { get; set; }
        public bool Move { get; set; }
        public bool TempDirectory { get; set; }
        public bool ProfileFolder { get; set; }
    }
}
