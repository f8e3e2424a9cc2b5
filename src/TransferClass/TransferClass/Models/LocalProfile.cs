/*
 * Each field is read as sent by the server; the filter and limit fields drive FetchFiles.GetFiles.
 */
namespace TransferClass.Models
{
    /// <summary>
    /// One source folder of a client as the server defines it; unset strings come as "" or "None".
    /// </summary>
    public class LocalProfile
    {
        public int Id { get; set; }
        public int ClientId { get; set; }
        public int ServerId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
        /// <summary>
        /// "DIRECT" in any case marks the profile for CoreService.DirectUpload; timed runs skip it.
        /// </summary>
        public string TransferType { get; set; }
        /// <summary>
        /// Only files directly in this folder are listed.
        /// </summary>
        public string PathName { get; set; }
        public string PathDomain { get; set; }
        public string PathUserName { get; set; }
        public string PathPassword { get; set; }
        public string FileDynamicSubFolder { get; set; }
        /// <summary>
        /// Comma or pipe list compared with the extension, ignoring a leading "*" or ".".
        /// </summary>
        public string FileExtension { get; set; }
        /// <summary>
        /// Globs that must all match the file name.
        /// </summary>
        public string FileNameFilter { get; set; }
        public string WhiteList { get; set; }
        public string BlackList { get; set; }
        /// <summary>
        /// Days; zero or less means no age limit.
        /// </summary>
        public int FileDayAgeLimit { get; set; }
        /// <summary>
        /// Bytes; zero or less means no size limit.
        /// </summary>
        public long FileSizeLimit { get; set; }
        public int DeleteDays { get; set; }
        public bool CompressFile { get; set; }
        public bool EncryptFile { get; set; }
    }
}
