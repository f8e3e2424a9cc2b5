using System;

namespace TransferClass.Models
{
    /// <summary>
    /// A result or log line sent to the server; Results carries the command's output.
    /// </summary>
    public class TransferHealthMessage
    {
        public int ClientId { get; set; }
        public int Code { get; set; }
        public int ProfileId { get; set; }
        public string Message { get; set; }
        public DateTime MessageDate { get; set; }
        public string Results { get; set; }
        public string Status { get; set; }
    }
}
