using System;

namespace Quanonor.PocketPC.TheLibrary.Messaging
{
	/// <summary>
	/// One message of a message queue: its bytes and its flags.
	/// </summary>
	public class Message
	{
		private byte[] _data;
		private MessageQueueFlags _flags;

		/// <summary>
		/// For messages that build their bytes themselves in GetBytes.
		/// </summary>
		public Message(MessageQueueFlags flags)
			: this(new byte[0], flags)
		{
		}

		public Message(byte[] data, MessageQueueFlags flags)
		{
			_data = data;
			_flags = flags;
		}

		public MessageQueueFlags Flags
		{
			get { return _flags; }
		}

		public virtual byte[] GetBytes()
		{
			return _data;
		}
	}
}
