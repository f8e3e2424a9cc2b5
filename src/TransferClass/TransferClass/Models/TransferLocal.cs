namespace TransferClass.Models
{
    /// <summary>
    /// One queued file as the server records it; Status runs Waiting, Sending, then Completed or
    /// Failed.
    /// </summary>
    public class TransferLocal
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public int ProfileId { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string SourcePath { get; set; }
        public string Status { get; set; }
    }
}
