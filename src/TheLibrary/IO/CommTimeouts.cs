/*
 * Converts the five serial timeout values to and from a 20-byte array, each value taking four
 * bytes at offsets 0, 4, 8, 12 and 16 in declaration order, in the byte order BitConverter uses on
 * the machine.
 */
using System;

namespace Quanonor.PocketPC.TheLibrary.IO
{
	/// <summary>
	/// Byte image of the native serial timeouts block: five 32-bit values in this order, 20 bytes.
	/// </summary>
	internal struct CommTimeouts
	{
		public UInt32 ReadIntervalTimeout;
		public UInt32 ReadTotalTimeoutMultiplier;
		public UInt32 ReadTotalTimeoutConstant;
		public UInt32 WriteTotalTimeoutMultiplier;
		public UInt32 WriteTotalTimeoutConstant;

		/// <summary>
		/// Needs at least 20 bytes; with fewer, BitConverter throws an argument exception instead
		/// of filling in zeros.
		/// </summary>
		public static CommTimeouts FromBinary(Byte[] data)
		{
			CommTimeouts value = new CommTimeouts();
			value.ReadIntervalTimeout = BitConverter.ToUInt32(data, 0);
			value.ReadTotalTimeoutMultiplier = BitConverter.ToUInt32(data, 4);
			value.ReadTotalTimeoutConstant = BitConverter.ToUInt32(data, 8);
			value.WriteTotalTimeoutMultiplier = BitConverter.ToUInt32(data, 12);
			value.WriteTotalTimeoutConstant = BitConverter.ToUInt32(data, 16);
			return value;
		}

		public Byte[] ToArray()
		{
			Byte[] data = new Byte[20];
			BitConverter.GetBytes(ReadIntervalTimeout).CopyTo(data, 0);
			BitConverter.GetBytes(ReadTotalTimeoutMultiplier).CopyTo(data, 4);
			BitConverter.GetBytes(ReadTotalTimeoutConstant).CopyTo(data, 8);
			BitConverter.GetBytes(WriteTotalTimeoutMultiplier).CopyTo(data, 12);
			BitConverter.GetBytes(WriteTotalTimeoutConstant).CopyTo(data, 16);
			return data;
		}
	}
}
