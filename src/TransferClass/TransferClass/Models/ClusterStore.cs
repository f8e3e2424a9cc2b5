namespace TransferClass.Models
{
    /// <summary>
    /// Holds the access token of the last sign-in.
    /// </summary>
    public class ClusterStore
    {
        public string AuthenticationId { get; set; }
    }
}
