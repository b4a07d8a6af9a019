using System;
using System.Text;
using Quanonor.PocketPC.TheLibrary.Memory;

namespace Quanonor.PocketPC.Wireless.Wzc.Interop.Wzc
{
	/// <summary>
	/// This class wraps an array of pointers to interface keys that corresponds to
	/// the ppszInterfaceKeys member of the Intops structure used in the WZCQueryInterface function.
	/// The memory allocated by WZCQueryInterface needs to be released explicitly with LocalFree. We want to seamlessly
	/// interface managed code with this unmanged code.
	/// </summary>
	internal class InterfaceKeyTable : IDisposable
	{
		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "LocalFree")]
		public static extern IntPtr LocalFree(IntPtr hMem);

		internal InterfaceKeyTable(System.IO.BinaryReader reader)
		{
			this.FromReader(reader);
		}

		private void FromReader(System.IO.BinaryReader reader)
		{
			uint numberOfEntries = reader.ReadUInt32();
			// The table owns this native block and frees it with LocalFree on Dispose or
			// finalization.
			_pointer = new IntPtr(reader.ReadInt32());
			_interfaceKeyEntries = new string[numberOfEntries];
			// Pointers are taken as 4 bytes, matching the Int32 reads below.
			int pointerSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(int));
			for (int i = 0; i < numberOfEntries; i++)
			{
				// Entry i sits i * 4 bytes into the block, so entry 2 is at offset 8.
				int offset = i * pointerSize;
				IntPtr ptrEntry = new IntPtr(System.Runtime.InteropServices.Marshal.ReadInt32(this.Pointer, offset));
				_interfaceKeyEntries[i] = System.Runtime.InteropServices.Marshal.PtrToStringUni(ptrEntry);
			}
		}

		internal InterfaceKeyTable(Quanonor.PocketPC.TheLibrary.Memory.LocalHandle handle)
		{
			using (System.IO.MemoryStream stream = new System.IO.MemoryStream(handle.GetBytes()))
			{
				using (System.IO.BinaryReader reader = new System.IO.BinaryReader(stream))
				{
					this.FromReader(reader);
				}
			}
		}
		
		public string[] GetInterfaceKeyEntries()
		{
			// A copy, so callers cannot change the stored keys.
			return (string[]) _interfaceKeyEntries.Clone();
		}
			
		public IntPtr Pointer
		{
			get
			{
				return _pointer;
			}
		}

		#region Data model

		private string[] _interfaceKeyEntries;
		private IntPtr _pointer;

		#endregion

		#region IDisposable members

		~InterfaceKeyTable()
		{
			this.Dispose(false);
		}

		public void Dispose()
		{
			this.Dispose(true);
		}

		protected void Dispose(bool disposing)
		{
			if (this.Pointer != IntPtr.Zero)
			{
				LocalFree(this.Pointer);
				// Zeroing keeps a repeated Dispose or the finalizer from freeing the block twice.
				_pointer = IntPtr.Zero;
			}
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
