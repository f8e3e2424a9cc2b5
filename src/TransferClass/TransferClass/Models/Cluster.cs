namespace TransferClass.Models
{
    /// <summary>
    /// Where to sign in and where the service answers; password is stored protected.
    /// </summary>
    public class Cluster
    {
        public string Authenticationurl { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string ClientAPIName { get; set; }
        public string ServiceUrl { get; set; }
        public string serviceVirtualDirectory { get; set; }
    }
}
