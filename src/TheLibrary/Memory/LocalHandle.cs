/*
 * Owns one block of native memory from LocalAlloc, sized when constructed, and frees it with
 * LocalFree on Dispose or finalization. The constructors can fill the block from a managed byte
 * array. CopyTo, CopyFrom and GetBytes move bytes between the block and managed arrays, checking
 * counts against Size. GetString decodes bytes from an offset and cuts the text at the first NUL
 * character. Static helpers free any given pointer and read NUL-terminated 16-bit character
 * strings.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Quanonor.PocketPC.TheLibrary.Memory
{
	public sealed class LocalHandle: IDisposable
	{
		private IntPtr _pointer;
		private int _size;
		
		public LocalHandle(AllocFlags flags, int size)
		{
			this._size = size;
			// A size of zero allocates nothing and leaves the pointer Zero, so Dispose then frees
			// nothing.
			if (this._size != 0)
				this._pointer = NativeMethods.LocalAlloc(flags, (uint)size);
			else
				this._pointer = IntPtr.Zero;
		}

		/// <summary>
		/// Chaining to the size constructor allocates count bytes first, then copies data from
		/// index; with null data the block is allocated but not filled.
		/// </summary>
		public LocalHandle(AllocFlags flags, byte[] data, int index, int count)
			: this(flags, count)
		{
			if ((data != null) && (count != 0))
				CopyFrom(data, index, count);
		}

		public LocalHandle(AllocFlags flags, byte[] data)
			: this(flags, data, 0, (data != null) ? data.Length : 0) {}

		~LocalHandle()
		{
			Dispose(false);
		}
		
		public void Dispose()
		{
			this.Dispose(true);
		}
		
		private void Dispose(bool disposing)
		{
			// Zeroing the pointer after freeing makes a second Dispose do nothing.
			if (this._pointer != IntPtr.Zero)
			{
				NativeMethods.LocalFree(this._pointer);
				this._pointer = IntPtr.Zero;
			}
			GC.SuppressFinalize(this);
		}
		
		public IntPtr Pointer
		{
			get { return this._pointer; }
		}

		public int Size
		{
			get { return this._size; }
		}

		public void CopyTo(byte[] buffer, int index, int count)
		{
			if (count == 0)
				return;
			// Only count is checked against Size; the index and range inside buffer are left to
			// Marshal.Copy.
			if (count > this.Size)
				throw new ArgumentException(string.Format("count must be <= {0}", this.Size));
			Marshal.Copy(this.Pointer, buffer, index, count);
		}
		
		public void CopyTo(byte[] buffer)
		{
			this.CopyTo(buffer, 0, buffer.Length);
		}
		
		public void CopyFrom(byte[] buffer, int index, int count)
		{
			if (count > this.Size)
				throw new ArgumentException(string.Format("count must be <= {0}", this.Size));
			Marshal.Copy(buffer, index, this.Pointer, count);
		}
		
		public void CopyFrom(byte[] buffer)
		{
			this.CopyFrom(buffer, 0, buffer.Length);
		}
		
		public byte[] GetBytes()
		{
			return this.GetBytes(0, this.Size);
		}
		
		public byte[] GetBytes(int index)
		{
			// Takes everything from index to the end: Size 10 and index 4 give 6 bytes.
			return this.GetBytes(index, this.Size - index);
		}
		
		public byte[] GetBytes(int index, int count)
		{
			// With Size 10, index 8 and count 2 pass, but count 3 throws.
			if ((index < 0) || ((index + count) > this.Size))
				throw new ArgumentException("index + count must be less than Size", "count");
			byte[] buffer = new byte[count];
			if (count != 0)
				Marshal.Copy(new IntPtr(this.Pointer.ToInt64() + index), buffer, 0, count);
			return buffer;
		}
		
		public string GetString()
		{
			return this.GetString(0);
		}
		
		public string GetString(int index)
		{
			return this.GetString(index, Encoding.Default);
		}
		
		public string GetString(Encoding encoding)
		{
			return this.GetString(0, encoding);
		}

		public string GetString(int index, Encoding encoding)
		{
			byte[] buffer = this.GetBytes(index);
			string value = encoding.GetString(buffer, 0, buffer.Length);
			// The whole tail is decoded before cutting, so with a single-byte encoding the bytes
			// "AB\0\0" give "AB".
			int nullPos = value.IndexOf('\0');
			if (nullPos == -1)
				return value;
			return value.Substring(0, nullPos);
		}

		public static void LocalFree(IntPtr ptr)
		{
			NativeMethods.LocalFree(ptr);
		}

		public static string FromWCharPointer(IntPtr ptr)
		{
			if (ptr == IntPtr.Zero)
				return null;
			// Counts 16-bit units from ptr until a zero unit; the terminator itself is not copied.
			int length = 0;
			while (true)
			{
				if (Marshal.ReadInt16(ptr, length * 2) == 0)
					break;
				length++;
			}
			if (length == 0)
				return string.Empty;
			char[] source = new char[length];
			Marshal.Copy(ptr, source, 0, length);
			return new string(source);
		}

		public static string FromTCharPointer(IntPtr ptr)
		{
			// A TCHAR is read as a 16-bit wide character here.
			return FromWCharPointer(ptr);
		}
	}
}
