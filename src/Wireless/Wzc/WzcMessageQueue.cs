using System;

using Quanonor.PocketPC.TheLibrary.Messaging;

namespace Quanonor.PocketPC.Wireless.Wzc
{
	/// <summary>
	/// The point-to-point message queue that the WZC service writes its log records into.
	/// </summary>
	public class WzcMessageQueue : MessageQueue
	{
		private const string QueueName = "WZCLogQueue";
		private const int MaxMessages = 64;

		public WzcMessageQueue()
			: base(QueueName, new MessageQueueOptions(MessageQueueFlags.None, MaxMessages, WzcLogEntry.Size, true))
		{
		}

		public new WzcLogEntry ReadMessage(TimeSpan timeout)
		{
			return (WzcLogEntry)base.ReadMessage(timeout);
		}

		protected override Message CreateMessage(byte[] data, MessageQueueFlags flags)
		{
			return new WzcLogEntry(data, flags);
		}
	}
}
