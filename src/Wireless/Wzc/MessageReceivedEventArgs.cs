using System;

namespace Quanonor.PocketPC.Wireless.Wzc
{
	/// <summary>
	/// Carries one log entry read from the WZC message queue.
	/// </summary>
	public class MessageReceivedEventArgs : EventArgs
	{
		private WzcLogEntry _logEntry;

		public MessageReceivedEventArgs(WzcLogEntry entry)
		{
			_logEntry = entry;
		}

		public WzcLogEntry LogEntry
		{
			get { return _logEntry; }
		}
	}
}
