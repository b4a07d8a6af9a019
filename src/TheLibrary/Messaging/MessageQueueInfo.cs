using System;
using System.IO;   

namespace Quanonor.PocketPC.TheLibrary.Messaging
{
    /// <summary>
    /// Information about a remote message queue.
    /// </summary>
    public class MessageQueueInfo
    {
        /// <summary>
        /// Byte length of the layout: six dwords, the first holding the size, then two ushorts, so
        /// 6 × 4 + 2 × 2 = 28.
        /// </summary>
        public const int Size = 28;

        private uint _dwFlags;
        private uint _dwMaxMessages;
        private uint _cbMaxMessage;
        private uint _dwCurrentMessages;
        private uint _dwMaxQueueMessages;
        private ushort _wNumReaders;
        private ushort _wNumWriters;

        public static MessageQueueInfo FromReader(BinaryReader reader)
        {
            return new MessageQueueInfo(reader);
        }

        internal MessageQueueInfo(byte[] data)
        {
            FromBytes(data);
        }

        /// <summary>
        /// Fields are read at fixed offsets in the machine's byte order, as BitConverter uses it. A
        /// shorter array throws NotSupportedException.
        /// </summary>
        private void FromBytes(byte[] data)
        {
            // Make sure we have enough data to read from
            if (data.Length < Size)
                throw new NotSupportedException(String.Format("Invalid MsgQueueInfo size ({0} < " + Size + ")", data.Length));

            // The leading dword must report at least 28. A larger value is accepted, and bytes
            // past offset 28 are never read.
            if (BitConverter.ToUInt32(data, 0) < Size)
                throw new NotSupportedException(String.Format("Invalid MsgQueueInfo size ({0} < " + Size + ")", BitConverter.ToUInt32(data, 0)));

            _dwFlags = BitConverter.ToUInt32(data, 4);
            _dwMaxMessages = BitConverter.ToUInt32(data, 8);
            _cbMaxMessage = BitConverter.ToUInt32(data, 12);
            _dwCurrentMessages = BitConverter.ToUInt32(data, 16);
            _dwMaxQueueMessages = BitConverter.ToUInt32(data, 20);
            _wNumReaders = BitConverter.ToUInt16(data, 24);
            _wNumWriters = BitConverter.ToUInt16(data, 26);
        }

        internal MessageQueueInfo(BinaryReader reader)
        {
            // ReadBytes returns fewer bytes at the end of the stream, and the length check then
            // turns that into NotSupportedException.
            FromBytes(reader.ReadBytes(MessageQueueInfo.Size));
        }

        /// <summary>
        /// Write the MessageQueueInfo to the specified BinaryWriter
        /// </summary>
        /// <param name="writer"></param>
        public void WriteTo(BinaryWriter writer)
        {
            writer.Write(this.GetBytes());
        }

        /// <summary>
        /// Return the MessageQueueInfo as a byte array
        /// </summary>
        public byte[] GetBytes()
        {
            byte[] bytes = new byte[MessageQueueInfo.Size];

            // The size field is always written as 28, even if a larger value was read.
            BitConverter.GetBytes((uint)MessageQueueInfo.Size).CopyTo(bytes, 0);
            BitConverter.GetBytes(_dwFlags).CopyTo(bytes, 4);
            BitConverter.GetBytes(_dwMaxMessages).CopyTo(bytes, 8);
            BitConverter.GetBytes(_cbMaxMessage).CopyTo(bytes, 12);
            BitConverter.GetBytes(_dwCurrentMessages).CopyTo(bytes, 16);
            BitConverter.GetBytes(_dwMaxQueueMessages).CopyTo(bytes, 20);
            BitConverter.GetBytes(_wNumReaders).CopyTo(bytes, 24);
            BitConverter.GetBytes(_wNumWriters).CopyTo(bytes, 26);

            return bytes;
        }

        /// <summary>
        /// Flags that describe the remote message queue.
        /// </summary>
        public MessageQueueFlags Flags
        {
            // Enum.ToObject keeps bits that have no named flag.
            get { return (MessageQueueFlags)Enum.ToObject(typeof(MessageQueueFlags), _dwFlags); }
        }

        /// <summary>
        /// The maximum number of messages in this message queue.
        /// </summary>
        public long MaxMessages
        {
            // Widening to long keeps values above int.MaxValue positive.
            get { return _dwMaxMessages; }
        }

        /// <summary>
        /// The maximum size in bytes of a message.
        /// </summary>
        public long MaxMessageSize
        {
            get { return _cbMaxMessage; }
        }

        /// <summary>
        /// The current number of messages in the message queue.
        /// </summary>
        public long CurrentMessages
        {
            get { return _dwCurrentMessages; }
        }

        /// <summary>
        /// The maximum number of messages in this message queue.
        /// </summary>
        public long MaxQueueMessages
        {
            get { return _dwMaxQueueMessages; }
        }

        /// <summary>
        /// The number of readers on this remote message queue.
        /// </summary>
        public int NumberOfReaders
        {
            get { return _wNumReaders; }
        }

        /// <summary>
        /// The number of writers on this remote message queue.
        /// </summary>
        public int NumberOfWriters
        {
            get { return _wNumWriters; }
        }
    }
}
