/*
 * Hosts a bindable collection of log entries and exposes it through the control's DataContext.
 * AddLog drops entries by level, indents them by Index, and replaces the collection through
 * clearLog once it grows past 200 items.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace UploadClient.Controls
{
    /// <summary>
    /// Interaction logic for Output.xaml
    /// </summary>
    public partial class Output : UserControl
    {
        public ObservableCollection<LogEntry> LogEntries { get; set; }

        /// <summary>
        /// Entries whose level is above this value are dropped, so the default of 1 admits only
        /// levels 1 and below.
        /// </summary>
        public int debugLevel = 1;

        public Output()
        {
            InitializeComponent();
            this.DataContext = this.LogEntries = new ObservableCollection<LogEntry>();
        }

        public void AddLog(LogEntry newEntry)
        {
            try
            {
                // At 201 entries the whole log is replaced rather than trimmed, before the new
                // entry is checked.
                if (this.LogEntries.Count > 200)
                {
                    this.clearLog();
                }
                if (newEntry.level <= this.debugLevel)
                {
                    // Index 2, 3 and 4 prepend 4, 8 and 12 spaces to the caller's own entry; for
                    // example, Index 3 turns "Done" into eight spaces followed by "Done".
                    if (newEntry.Index == 2)
                    {
                        newEntry.Message = "    " + newEntry.Message;
                    }
                    else if (newEntry.Index == 3)
                    {
                        newEntry.Message = "        " + newEntry.Message;
                    }
                    else if (newEntry.Index == 4)
                    {
                        newEntry.Message = "            " + newEntry.Message;
                    }
                    this.LogEntries.Add(newEntry);
                }
            }
            catch
            {
            }
        }

        public void clearLog()
        {
            // The new collection is assigned to DataContext as well, so bindings follow it, but
            // references to the old collection are not updated.
            this.DataContext = this.LogEntries = new ObservableCollection<LogEntry>();
        }
    }
}
