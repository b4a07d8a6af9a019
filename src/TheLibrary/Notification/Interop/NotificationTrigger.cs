/*
 * Reads a fixed-size trigger record from native memory or a reader into managed fields, and builds
 * such a record back through the nested LocalHandle. Every input path ends in FromReader, which
 * checks the leading size field against Size. The record holds a type, an event, two pointers to
 * null-terminated UTF-16 strings and two 16-byte times; LocalHandle owns the string memory its
 * pointers refer to, so its bytes are valid only until disposal.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Quanonor.PocketPC.TheLibrary.Memory;

namespace Quanonor.PocketPC.TheLibrary.Notification.Interop
{
	internal class NotificationTrigger
	{
		/// <summary>
		/// With 4-byte pointers this is 12 + 8 + 32 = 52 bytes: three 32-bit values, two pointers
		/// and two 16-byte times.
		/// </summary>
		public static int Size = 3 * Marshal.SizeOf(typeof (UInt32)) + 2 * Marshal.SizeOf(typeof (IntPtr)) + 32;
		private TriggerType _type;
		private Event _event;
		private String _application;
		private String _arguments;
		private DateTime _startTime;
		private DateTime _endTime;

		internal NotificationTrigger(BinaryReader reader)
		{
			FromReader(reader);
		}

		internal NotificationTrigger(IntPtr ptr)
		{
			Byte[] bytes = new byte[4];
			Marshal.Copy(ptr, bytes, 0, bytes.Length);
			// The first four bytes give the record's own length, so the second copy takes exactly
			// that many bytes, e.g. 52, from ptr.
			bytes = new Byte[BitConverter.ToUInt32(bytes, 0)];
			Marshal.Copy(ptr, bytes, 0, bytes.Length);

			MemoryStream memoryStream = new MemoryStream(bytes);
			try
			{
				BinaryReader reader = new BinaryReader(memoryStream);
				try
				{
					FromReader(reader);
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

		internal NotificationTrigger(Quanonor.PocketPC.TheLibrary.Memory.LocalHandle handle)
		{
			// Reads the whole block; this constructor does not dispose handle, which stays with
			// the caller.
			MemoryStream memoryStream = new MemoryStream(handle.GetBytes());
			try
			{
				BinaryReader reader = new BinaryReader(memoryStream);
				try
				{
					FromReader(reader);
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

		public TriggerType Type
		{
			get { return _type; }
		}

		public Event Event
		{
			get { return _event; }
		}

		public String Application
		{
			get { return _application; }
		}

		public String Arguments
		{
			get { return _arguments; }
		}

		public DateTime StartTime
		{
			get { return _startTime; }
		}

		public DateTime EndTime
		{
			get { return _endTime; }
		}

		private void FromReader(BinaryReader reader)
		{
			UInt32 length = reader.ReadUInt32();
			// Any length other than Size is rejected before the remaining fields are read.
			if (length != Size)
				throw new NotSupportedException(String.Format("Unknown size ({0})", length));

			_type = (TriggerType) Enum.ToObject(typeof (TriggerType), reader.ReadUInt32());
			_event = (Event) Enum.ToObject(typeof (Event), reader.ReadUInt32());
			// Pointers are read as 32-bit values and the strings they point to are copied now; a
			// null result becomes String.Empty below.
			_application = Quanonor.PocketPC.TheLibrary.Memory.LocalHandle.FromWCharPointer(new IntPtr(reader.ReadInt32()));
			_arguments = Quanonor.PocketPC.TheLibrary.Memory.LocalHandle.FromWCharPointer(new IntPtr(reader.ReadInt32()));
			_startTime = Window.FromSystemTime(reader.ReadBytes(16));
			_endTime = Window.FromSystemTime(reader.ReadBytes(16));
			if (_application == null)
				_application = String.Empty;
			if (_arguments == null)
				_arguments = String.Empty;
		}

		public LocalHandle ToLocalMemory()
		{
			// The caller owns the returned handle and must dispose it to free the two string
			// blocks.
			return new LocalHandle(this);
		}

		public sealed class LocalHandle : IDisposable
		{
			private Quanonor.PocketPC.TheLibrary.Memory.LocalHandle _applicationHandle;
			private Quanonor.PocketPC.TheLibrary.Memory.LocalHandle _argumentsHandle;
			private bool _isDisposed;
			private byte[] _data;

			public LocalHandle(NotificationTrigger value)
			{
				// Fixed allocations keep the pointers stable, and the added "\0" terminates each
				// string, so "a" becomes the four bytes of "a\0".
				_applicationHandle = new Quanonor.PocketPC.TheLibrary.Memory.LocalHandle(AllocFlags.Fixed, Encoding.Unicode.GetBytes(value._application + "\0"));
				_argumentsHandle = new Quanonor.PocketPC.TheLibrary.Memory.LocalHandle(AllocFlags.Fixed, Encoding.Unicode.GetBytes(value._arguments + "\0"));
				_data = new byte[Size];

				// Write the size
				BitConverter.GetBytes((UInt32) _data.Length).CopyTo(_data, 0);
				// Write Type
				BitConverter.GetBytes((UInt32) value._type).CopyTo(_data, 4);
				// Write Event
				BitConverter.GetBytes((UInt32) value._event).CopyTo(_data, 8);
				// Write the application
				// Offsets are 0 size, 4 type, 8 event, 12 application, 16 arguments, 20 start time
				// and 36 end time.
				BitConverter.GetBytes(_applicationHandle.Pointer.ToInt32()).CopyTo(_data, 12);
				// Write the arguments
				BitConverter.GetBytes(_argumentsHandle.Pointer.ToInt32()).CopyTo(_data, 16);
				// Write the start time
				Window.ToSystemTime(value._startTime).CopyTo(_data, 20);
				// Write the endtime
				Window.ToSystemTime(value._endTime).CopyTo(_data, 36);
			}

			public byte[] GetBytes()
			{
				if (_isDisposed)
					throw new ObjectDisposedException(GetType().Name);
				return _data;
			}

			~LocalHandle()
			{
				Dispose(false);
			}

			public void Dispose()
			{
				Dispose(true);
			}

			private void Dispose(bool disposing)
			{
				// Setting the flag first makes a second Dispose, or the finalizer after Dispose,
				// do nothing; both string blocks are freed whether or not disposing is true.
				if (_isDisposed)
					return;
				_isDisposed = true;
				_applicationHandle.Dispose();
				_applicationHandle = null;
				_argumentsHandle.Dispose();
				_argumentsHandle = null;
			}
		}
	}
}
