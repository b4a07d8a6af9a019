using System;
using System.Runtime.InteropServices;
using Quanonor.PocketPC.TheLibrary.Diagnostics;
using Quanonor.PocketPC.TheLibrary.Memory;
using Quanonor.PocketPC.TheLibrary.Messaging;

namespace Quanonor.PocketPC.TheLibrary
{
	/// <summary>
	/// The coredll.dll functions the library calls. The message queue wrappers turn a failed call
	/// into the exception of its Win32 error.
	/// </summary>
	internal sealed class NativeMethods
	{
		private NativeMethods()
		{
		}

		#region Constants

		internal const uint GenericRead = 0x80000000;
		internal const uint GenericWrite = 0x40000000;
		internal const uint OpenExisting = 3;
		internal const uint FileAttributeNormal = 0x00000080;
		internal const uint MaxDWord = 0xFFFFFFFF;
		internal static readonly IntPtr InvalidHandleValue = new IntPtr(-1);

		#endregion

		#region Memory

		[DllImport("coredll.dll", SetLastError = true)]
		internal static extern IntPtr LocalAlloc(AllocFlags uFlags, uint uBytes);

		[DllImport("coredll.dll", SetLastError = true)]
		internal static extern IntPtr LocalFree(IntPtr hMem);

		#endregion

		#region Power and processes

		[DllImport("coredll.dll", EntryPoint = "SystemIdleTimerReset")]
		internal static extern void _systemIdleTimerReset();

		[DllImport("coredll.dll", EntryPoint = "SetPowerRequirement", SetLastError = true)]
		internal static extern IntPtr _setPowerRequirement(IntPtr pvDevice, PowerState deviceState, PowerRequirementFlags deviceFlags, IntPtr pvSystemState, uint stateFlags);

		[DllImport("coredll.dll", EntryPoint = "ReleasePowerRequirement", SetLastError = true)]
		internal static extern uint _releasePowerRequirement(IntPtr handle);

		/// <summary>
		/// With dwDeviceFlags 1 (POWER_NAME) pvDevice is the device name. Returns a Win32 error code.
		/// </summary>
		[DllImport("coredll.dll", SetLastError = true)]
		internal static extern int SetDevicePower(string pvDevice, uint dwDeviceFlags, PowerState state);

		/// <summary>
		/// lpProcessInformation points to 16 bytes: process handle, thread handle, process id and
		/// thread id, 32 bits each.
		/// </summary>
		[DllImport("coredll.dll", EntryPoint = "CreateProcess", SetLastError = true)]
		internal static extern bool _createProcess(string pszImageName, string pszCmdLine, IntPtr psaProcess, IntPtr psaThread, bool fInheritHandles, int fdwCreate, IntPtr pvEnvironment, string pszCurDir, IntPtr psiStartInfo, IntPtr pProcInfo);

		#endregion

		#region Files, devices and serial ports

		[DllImport("coredll.dll", SetLastError = true)]
		internal static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

		[DllImport("coredll.dll", SetLastError = true)]
		internal static extern unsafe bool ReadFile(IntPtr hFile, byte* lpBuffer, int nNumberOfBytesToRead, out int lpNumberOfBytesRead, IntPtr lpOverlapped);

		[DllImport("coredll.dll", SetLastError = true)]
		internal static extern unsafe bool WriteFile(IntPtr hFile, byte* lpBuffer, int nNumberOfBytesToWrite, out int lpNumberOfBytesWritten, IntPtr lpOverlapped);

		[DllImport("coredll.dll", SetLastError = true)]
		internal static extern bool CloseHandle(IntPtr hObject);

		[DllImport("coredll.dll", SetLastError = true)]
		internal static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, byte[] lpInBuffer, int nInBufferSize, byte[] lpOutBuffer, int nOutBufferSize, out int lpBytesReturned, IntPtr lpOverlapped);

		[DllImport("coredll.dll", SetLastError = true)]
		internal static extern unsafe bool GetCommState(IntPtr hFile, byte* lpDCB);

		[DllImport("coredll.dll", SetLastError = true)]
		internal static extern unsafe bool SetCommState(IntPtr hFile, byte* lpDCB);

		[DllImport("coredll.dll", SetLastError = true)]
		internal static extern unsafe bool GetCommTimeouts(IntPtr hFile, byte* lpCommTimeouts);

		[DllImport("coredll.dll", SetLastError = true)]
		internal static extern unsafe bool SetCommTimeouts(IntPtr hFile, byte* lpCommTimeouts);

		[DllImport("coredll.dll", SetLastError = true)]
		internal static extern bool ClearCommError(IntPtr hFile, out uint lpErrors, IntPtr lpStat);

		/// <summary>
		/// Fills pDevList with the active device names as UTF-16, each NUL-terminated, with a
		/// second NUL at the end. pBufLen is the buffer's size in bytes. Returns a Win32 error code.
		/// </summary>
		[DllImport("coredll.dll", SetLastError = true)]
		internal static extern unsafe uint EnumDevices(byte* pDevList, int* pBufLen);

		#endregion

		#region Message queues

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern IntPtr CreateMsgQueue(string lpszName, byte[] lpOptions);

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern bool ReadMsgQueue(IntPtr hMsgQ, byte[] lpBuffer, int cbBufferSize, out int lpNumberOfBytesRead, uint dwTimeout, out MessageQueueFlags pdwFlags);

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern bool WriteMsgQueue(IntPtr hMsgQ, byte[] lpBuffer, int cbDataSize, uint dwTimeout, MessageQueueFlags dwFlags);

		[DllImport("coredll.dll", SetLastError = true)]
		private static extern bool GetMsgQueueInfo(IntPtr hMsgQ, byte[] lpInfo);

		[DllImport("coredll.dll", EntryPoint = "CloseMsgQueue", SetLastError = true)]
		internal static extern bool CloseMessageQueue(IntPtr hMsgQ);

		/// <summary>
		/// Creates the named queue or opens it when it exists; the caller reads the last Win32
		/// error (AlreadyExists) straight after.
		/// </summary>
		internal static IntPtr CreateMessageQueue(string name, MessageQueueOptions options)
		{
			IntPtr handle = CreateMsgQueue(name, options.GetBytes());
			if (handle == IntPtr.Zero)
				throw Win32Error.CreateNativeException();
			return handle;
		}

		/// <summary>
		/// Waits up to timeout for a message (-1 ms waits forever); an empty queue throws the
		/// Timeout error. flags receives the message's flags.
		/// </summary>
		internal static byte[] ReadMessageQueue(IntPtr handle, int maxMessageSize, TimeSpan timeout, ref MessageQueueFlags flags)
		{
			byte[] buffer = new byte[maxMessageSize];
			int count;
			if (!ReadMsgQueue(handle, buffer, buffer.Length, out count, ToMilliseconds(timeout), out flags))
				throw Win32Error.CreateNativeException();
			byte[] data = new byte[count];
			Array.Copy(buffer, data, count);
			return data;
		}

		internal static void WriteMessageQueue(IntPtr handle, byte[] data, TimeSpan timeout, MessageQueueFlags flags)
		{
			if (!WriteMsgQueue(handle, data, data.Length, ToMilliseconds(timeout), flags))
				throw Win32Error.CreateNativeException();
		}

		internal static MessageQueueInfo GetMessageQueueInfo(IntPtr handle)
		{
			byte[] data = new byte[MessageQueueInfo.Size];
			BitConverter.GetBytes(MessageQueueInfo.Size).CopyTo(data, 0);
			if (!GetMsgQueueInfo(handle, data))
				throw Win32Error.CreateNativeException();
			return new MessageQueueInfo(data);
		}

		/// <summary>
		/// -1 ms becomes 0xFFFFFFFF, the native INFINITE.
		/// </summary>
		private static uint ToMilliseconds(TimeSpan timeout)
		{
			return (uint)(int)timeout.TotalMilliseconds;
		}

		#endregion
	}
}
