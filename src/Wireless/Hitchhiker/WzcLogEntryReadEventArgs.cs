using System;
using Quanonor.PocketPC.Wireless.Wzc;

namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
    /// <summary>
    /// Carries one entry of the WZC log to the agents.
    /// </summary>
    public class WzcLogEntryReadEventArgs : EventArgs
    {
        private WzcLogEntry _logEntry;

        public WzcLogEntryReadEventArgs(WzcLogEntry logEntry)
        {
            _logEntry = logEntry;
        }

        public WzcLogEntry LogEntry
        {
            get { return _logEntry; }
        }
    }
}
