namespace TransferClass.Models
{
    /// <summary>
    /// The settings file's content; ClientKey is stored protected.
    /// </summary>
    public class InstanceSettings
    {
        public string InstanceName { get; set; }
        public Cluster ClusterDetails { get; set; }
        public string ClientKey { get; set; }
    }
}
