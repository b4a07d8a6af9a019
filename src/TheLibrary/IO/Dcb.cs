/*
 * Holds a 28-byte packed record of port settings such as baud rate, parity and flow control, and
 * converts it to and from bytes. The private constructor and ToArray read and write the fields in
 * the same declared order, so FromBinary(ToArray()) gives back an equal value. Flag packs one-bit
 * and two-bit settings that the properties read and set through GetBoolean, SetBoolean or masks
 * and shifts.
 */
using System;
using System.IO;

namespace Quanonor.PocketPC.TheLibrary.IO
{
	[Obsolete]
	internal struct Dcb
	{
		public UInt32 DcbLength;
		public DcbBaudRate BaudRate;
		/// <summary>
		/// Packed bit field, the native order from bit 0 (Binary) to bit 14 (AbortOnError). The
		/// properties below each read or write one flag or a two-bit group within it.
		/// </summary>
		public UInt32 Flag;
		public UInt16 Reserved;
		public UInt16 XonLim;
		public UInt16 XoffLim;
		public Byte ByteSize;
		public DcbParity Parity;
		public DcbStopBits StopBits;
		public Byte XonChar;
		public Byte XoffChar;
		public Byte ErrorChar;
		public Byte EofChar;
		public Byte EvtChar;
		public UInt16 Reserved1;

		public static bool GetBoolean(uint flag, int bitMask)
		{
			// Any bit of bitMask that is also set in flag makes this true; Binary passes 0x1, so a
			// Flag of 0x3 reads as true.
			return (flag & bitMask) != 0;
		}

		public static uint SetBoolean(uint flag, uint bitMask, bool value)
		{
			// XOR with 0xFFFF clears the masked bit, then the bit is ORed back in only when value
			// is true: SetBoolean(0x5, 0x2, true) gives 0x7 and SetBoolean(0x7, 0x4, false) gives
			// 0x3.
			return (flag & (0xFFFF ^ bitMask)) | (uint)(value ? bitMask : 0);
		}

		public bool Binary
		{
			get { return GetBoolean(Flag, 0x1); }
			set { Flag = SetBoolean(Flag, 0x1, value); }
		}

		public bool ParityChecking
		{
			get { return GetBoolean(Flag, 0x2); }
			set { Flag = SetBoolean(Flag, 0x2, value); }
		}

		public bool OutxCtsFlow
		{
			get { return GetBoolean(Flag, 0x4); }
			set { Flag = SetBoolean(Flag, 0x4, value); }
		}

		public bool OutxDsrFlow
		{
			get { return GetBoolean(Flag, 0x8); }
			set { Flag = SetBoolean(Flag, 0x8, value); }
		}

		public DtrControl DtrControl
		{
			// Two-bit group at bits 4–5, so a Flag of 0x20 reads as 2.
			get { return (DtrControl)Enum.ToObject(typeof(DtrControl), (Flag & 0x30) >> 4); }
			// Clears bits 4–5 before ORing in the shifted value, so setting 1 on a Flag of 0x20
			// gives 0x10.
			set { Flag = (Flag & (0xFFFF ^ 0x30)) | ((uint)value << 4); }
		}

		public bool DsrSensitivity
		{
			get { return GetBoolean(Flag, 0x40); }
			set { Flag = SetBoolean(Flag, 0x40, value); }
		}

		public bool TXContinueOnXoff
		{
			get { return GetBoolean(Flag, 0x80); }
			set { Flag = SetBoolean(Flag, 0x80, value); }
		}

		public bool OutX
		{
			get { return GetBoolean(Flag, 0x100); }
			set { Flag = SetBoolean(Flag, 0x100, value); }
		}

		public bool InX
		{
			get { return GetBoolean(Flag, 0x200); }
			set { Flag = SetBoolean(Flag, 0x200, value); }
		}

		public bool ReplaceErrorChar
		{
			get { return GetBoolean(Flag, 0x400); }
			set { Flag = SetBoolean(Flag, 0x400, value); }
		}

		public bool Null
		{
			get { return GetBoolean(Flag, 0x800); }
			set { Flag = SetBoolean(Flag, 0x800, value); }
		}

		public RtsControl RtsControl
		{
			// Two-bit group at bits 12–13, so a Flag of 0x2000 reads as 2.
			get { return (RtsControl)Enum.ToObject(typeof(RtsControl), (Flag & 0x3000) >> 12); }
			// Same clear-then-OR as DtrControl at bits 12–13, so value 1 becomes 0x1000.
			set { Flag = (Flag & (0xFFFF ^ 0x3000)) | ((uint)value << 12); }
		}

		public bool AbortOnError
		{
			get { return GetBoolean(Flag, 0x4000); }
			set { Flag = SetBoolean(Flag, 0x4000, value); }
		} 

		public static Dcb FromBinary(Byte[] data)
		{
			// Reads from the start of data, and only the first 28 bytes are used.
			return FromBinary(data, 0, data.Length);
		}

		public static Dcb FromBinary(Byte[] data, int index, int count)
		{
			return new Dcb(data, index, count);
		}

		private Dcb(Byte[] data, int index, int count)
		{
			// The stream is read-only over the given slice; a count below 28 makes a read throw
			// EndOfStreamException before every field is set.
			MemoryStream memoryStream = new MemoryStream(data, index, count, false);
			try
			{
				BinaryReader reader = new BinaryReader(memoryStream);
				try
				{
					DcbLength = reader.ReadUInt32();
					// Enum fields are read at their stored width, four bytes for BaudRate and one
					// each for Parity and StopBits, then converted with Enum.ToObject.
					BaudRate = (DcbBaudRate) Enum.ToObject(typeof (DcbBaudRate), reader.ReadUInt32());
					Flag = reader.ReadUInt32();
					Reserved = reader.ReadUInt16();
					XonLim = reader.ReadUInt16();
					XoffLim = reader.ReadUInt16();
					ByteSize = reader.ReadByte();
					Parity = (DcbParity) Enum.ToObject(typeof (DcbParity), reader.ReadByte());
					StopBits = (DcbStopBits) Enum.ToObject(typeof (DcbStopBits), reader.ReadByte());
					XonChar = reader.ReadByte();
					XoffChar = reader.ReadByte();
					ErrorChar = reader.ReadByte();
					EofChar = reader.ReadByte();
					EvtChar = reader.ReadByte();
					Reserved1 = reader.ReadUInt16();
				}
				finally
				{
					reader.Close();
				}
			}
			finally
			{
				memoryStream.Close();
			}
		}

		public Byte[] ToArray()
		{
			MemoryStream memoryStream = new MemoryStream();
			try
			{
				BinaryWriter writer = new BinaryWriter(memoryStream);
				try
				{
					writer.Write(DcbLength);
					writer.Write((UInt32) BaudRate);
					writer.Write(Flag);
					writer.Write(Reserved);
					writer.Write(XonLim);
					writer.Write(XoffLim);
					writer.Write(ByteSize);
					writer.Write((Byte) Parity);
					writer.Write((Byte) StopBits);
					writer.Write(XonChar);
					writer.Write(XoffChar);
					writer.Write(ErrorChar);
					writer.Write(EofChar);
					writer.Write(EvtChar);
					writer.Write(Reserved1);
					// The array is taken before the finally blocks close the writer and stream.
					return memoryStream.ToArray();
				}
				finally
				{
					writer.Close();
				}
			}
			finally
			{
				memoryStream.Close();
			}
		}
	}
}
