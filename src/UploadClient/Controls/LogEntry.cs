/*
 * A bindable log record with a timestamp, a message, an indent index and a level that Output
 * compares against its debugLevel.
 */
using System;
using Caliburn.Micro;

namespace UploadClient.Controls
{
    public class LogEntry : PropertyChangedBase
    {
        public DateTime DateTime { get; set; }

        public int Index { get; set; }

        public string Message { get; set; }

        public int level { get; set; }
    }
}
