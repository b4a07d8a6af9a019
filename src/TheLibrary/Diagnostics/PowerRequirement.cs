/*
 * Holds a native power requirement for a named device: the constructor sets it and throws a native
 * exception on a zero handle; Dispose or the finalizer releases it and zeroes the handle, so later
 * calls do nothing.
 */
namespace Quanonor.PocketPC.TheLibrary.Diagnostics
{
	using System;
	using System.Text;
	using Quanonor.PocketPC.TheLibrary.Memory;

	public class PowerRequirement : IDisposable
	{
		private IntPtr _handle;

		public PowerRequirement(string deviceName, PowerState powerState, PowerRequirementFlags flags)
		{
			// The name is passed as a null-terminated UTF-16 string in a fixed local buffer.
			using (LocalHandle nameMem = new LocalHandle(AllocFlags.Fixed, Encoding.Unicode.GetBytes(deviceName + "\0")))
			{
				_handle = NativeMethods._setPowerRequirement(nameMem.Pointer, powerState, flags, IntPtr.Zero, 0);

				if (_handle == IntPtr.Zero)
				{
					throw Win32Error.CreateNativeException();
				}
			}
		}

		~PowerRequirement()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (_handle != IntPtr.Zero)
			{
				if (Win32Error.Success != NativeMethods._releasePowerRequirement(_handle))
				{
					throw Win32Error.CreateNativeException();
				}
				_handle = IntPtr.Zero;
			}
		}

		public IntPtr Handle
		{
			get { return _handle; }
		}
	}
}
