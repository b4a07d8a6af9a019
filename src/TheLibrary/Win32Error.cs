using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Quanonor.PocketPC.TheLibrary
{
	/// <summary>
	/// Win32 error codes that native results are compared with.
	/// </summary>
	public sealed class Win32Error
	{
		public const uint Success = 0;
		public const uint FileNotFound = 2;
		public const uint InvalidParameter = 87;
		public const uint InsufficientBuffer = 122;
		public const uint AlreadyExists = 183;
		public const uint MoreData = 234;
		public const uint NoMoreDevices = 1248;
		public const uint ClassDoesNotExist = 1411;
		public const uint Timeout = 1460;

		private Win32Error()
		{
		}

		/// <summary>
		/// Wraps the last Win32 error of a native call declared with SetLastError.
		/// </summary>
		public static Exception CreateNativeException()
		{
			return new Win32Exception(Marshal.GetLastWin32Error());
		}
	}
}
