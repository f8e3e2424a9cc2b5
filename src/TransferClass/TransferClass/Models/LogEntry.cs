namespace TransferClass.Models
{
    /// <summary>
    /// One progress report from the library; Index is the indentation depth and level the detail
    /// level the window filters on.
    /// </summary>
    public class LogEntry
    {
        public int Index { get; set; }
        public int level { get; set; }
        public string Message { get; set; }
    }
}
