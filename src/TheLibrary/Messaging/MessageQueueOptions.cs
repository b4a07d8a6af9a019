using System;
using System.IO;

namespace Quanonor.PocketPC.TheLibrary.Messaging
{
	/// <summary>
	/// Options when opening a remote message queue.
	/// </summary>
	public class MessageQueueOptions
	{
		/// <summary>
		/// Five 4-byte fields, the first holding the size, so 5 × 4 = 20.
		/// </summary>
		private const int Size = 20;

		private uint _dwFlags;
		private uint _dwMaxMessages;
		private uint _cbMaxMessage;
		private int _bReadAccess;

		public static MessageQueueOptions FromReader(BinaryReader reader)
		{
			return new MessageQueueOptions(reader);
		}

		protected MessageQueueOptions(BinaryReader reader)
		{
			// The size dword must equal exactly 20, unlike MessageQueueInfo, which accepts larger
			// values. A short stream throws EndOfStreamException.
			if (reader.ReadUInt32() != MessageQueueOptions.Size)
				throw new NotSupportedException("Invalid MsgQueueOptions size");

			_dwFlags = reader.ReadUInt32();
			_dwMaxMessages = reader.ReadUInt32();
			_cbMaxMessage = reader.ReadUInt32();
			_bReadAccess = reader.ReadInt32();
		}

		public void WriteTo(BinaryWriter writer)
		{
			writer.Write(this.GetBytes());
		}

		public byte[] GetBytes()
		{
			byte[] bytes = new byte[MessageQueueOptions.Size];

			// Writes the same layout the reading constructor expects, so the two round-trip.
			BitConverter.GetBytes((uint)MessageQueueOptions.Size).CopyTo(bytes, 0);
			BitConverter.GetBytes(_dwFlags).CopyTo(bytes, 4);
			BitConverter.GetBytes(_dwMaxMessages).CopyTo(bytes, 8);
			BitConverter.GetBytes(_cbMaxMessage).CopyTo(bytes, 12);
			BitConverter.GetBytes(_bReadAccess).CopyTo(bytes, 16);

			return bytes;
		}

		/// <summary>
		/// Create a new instance of MessageQueueOptions.
		/// </summary>
		/// <param name="flags">
		/// Flags describing all the options for a remote message queue.
		/// </param>
		/// <param name="maxMessages">
		/// The maximum amount of messages allowed in a remote message queue.
		/// </param>
		/// <param name="maxMessageSize">
		/// The maximum allowed size of a message in a remote message queue.
		/// </param>
		/// <param name="readAccess">
		/// Whether to open the remote message queue with the right to read from it.
		/// </param>
		public MessageQueueOptions(MessageQueueFlags flags, int maxMessages, int maxMessageSize, bool readAccess)
		{
		    Flags = flags;
			MaxMessages = maxMessages;
			MaxMessageSize = maxMessageSize;
			ReadAccess = readAccess;
		}

		#region Properties

		/// <summary>
		/// Flags that describe the remote message queue.
		/// </summary>
		public MessageQueueFlags Flags
		{
			get { return (MessageQueueFlags)Enum.ToObject(typeof(MessageQueueFlags), _dwFlags); }
			set { _dwFlags = (uint)value; }
		}

		/// <summary>
		/// The maximum number of messages in this message queue.
		/// </summary>
		public int MaxMessages
		{
			get { return (int)_dwMaxMessages; }
			// The value is stored unsigned: setting -1 keeps 4294967295, and the getter casts it
			// back to -1.
			set { _dwMaxMessages = (uint)value; }
		}

		/// <summary>
		/// The maximum size in bytes of a message.
		/// </summary>
		public int MaxMessageSize
		{
			get { return (int)_cbMaxMessage; }
			set { _cbMaxMessage = (uint)value; }
		}

		/// <summary>
		/// Read access.
		/// </summary>
		public bool ReadAccess
		{
			get { return _bReadAccess != 0; }
			// Stored as 1 or 0. Any nonzero value read from a stream counts as true.
			set { _bReadAccess = value ? 1 : 0; }
		}
		#endregion
	}
}
