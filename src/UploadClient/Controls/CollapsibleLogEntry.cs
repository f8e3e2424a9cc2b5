/*
 * A log entry that also carries a list of nested log entries.
 */
using System.Collections.Generic;

namespace UploadClient.Controls
{
    public class CollapsibleLogEntry : LogEntry
    {
        public List<LogEntry> Contents { get; set; }
    }
}
