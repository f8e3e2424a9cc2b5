namespace TransferClass.Models
{
    /// <summary>
    /// The client this machine runs as; PollInterval is in seconds.
    /// </summary>
    public class LocalClient
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public string WorkingDirectory { get; set; }
        public int PollInterval { get; set; }
    }
}
