/*
 * Works out the device type from the OS version numbers on the first call and keeps the answer in
 * a static field for the rest of the process.
 */
using System;
using System.Runtime.InteropServices;

namespace Quanonor.PocketPC.Wireless.Wzc.Interop.Wzc
{
	/// <summary>
	/// Tells the Windows Mobile release from the version the OS reports.
	/// </summary>
	public sealed class Device
	{
		private Device()
		{
		}

		/// <summary>
		/// Undetermined means the OS has not been asked yet. The first successful GetDeviceType
		/// call replaces it with a definite value.
		/// </summary>
		private static DeviceType _deviceType = DeviceType.Undetermined;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct OsVersionInfo
		{
			public int OSVersionInfoSize;
			public int MajorVersion;
			public int MinorVersion;
			public int BuildNumber;
			public int PlatformId;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string CSDVersion;
		}

		[DllImport("coredll.dll", EntryPoint = "GetVersionExW", SetLastError = true)]
		private static extern bool GetVersionEx(ref OsVersionInfo versionInfo);

		public static DeviceType GetDeviceType()
		{
			if (_deviceType == DeviceType.Undetermined)
			{
				OsVersionInfo info = new OsVersionInfo();
				// GetVersionEx needs the structure size in the first field before the call. If the
				// call fails, the exception leaves the cache Undetermined, so the next call asks
				// again.
				info.OSVersionInfoSize = Marshal.SizeOf(typeof(OsVersionInfo));
				if (!GetVersionEx(ref info))
					throw Quanonor.PocketPC.TheLibrary.Win32Error.CreateNativeException();

				// The checks run from the newest version down: 5.x or later gives WM5, 4.21 or
				// later gives WM2003SE, exactly 4.20 gives WM2003, any 3.x gives PPC2002, and
				// anything else, such as 4.10, gives Unknown.
				if (info.MajorVersion >= 5)
					_deviceType = DeviceType.WM5;
				else if (info.MajorVersion == 4 && info.MinorVersion >= 21)
					_deviceType = DeviceType.WM2003SE;
				else if (info.MajorVersion == 4 && info.MinorVersion == 20)
					_deviceType = DeviceType.WM2003;
				else if (info.MajorVersion == 3)
					_deviceType = DeviceType.PPC2002;
				else
					_deviceType = DeviceType.Unknown;
			}
			return _deviceType;
		}
	}
}
