/*
 * Static wrappers over coredll window functions. FindWindow and SendMessage turn failures into
 * exceptions built by Win32Error, SetForegroundWindow reports success as a bool, and GetCapture
 * and SetCapture are exposed as they are. SetLastError = true is what lets
 * Marshal.GetLastWin32Error read the error code after each call.
 */
using System;
using System.Runtime.InteropServices;
using Quanonor.PocketPC.TheLibrary;

namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
	/// <summary>
	/// Provides Win32 window functions.
	/// </summary>
	public sealed class Window
	{
		[DllImport("coredll.dll", EntryPoint = "GetCapture", SetLastError = true)]
		internal static extern IntPtr GetCapture();

		[DllImport("coredll.dll", EntryPoint = "SetCapture", SetLastError = true)]
		internal static extern IntPtr SetCapture( IntPtr hWnd );

		[DllImport("coredll.dll", EntryPoint = "FindWindow", SetLastError = true)]
		private static extern IntPtr _findWindow( string lpClassName, string lpWindowName );

		[DllImport("coredll.dll", EntryPoint = "SendMessage", SetLastError = true)]
		private static extern ushort _sendMessage( IntPtr hWnd, ushort msg, ushort wParam, uint  lParam );

		[DllImport("coredll.dll", EntryPoint = "SetForegroundWindow", SetLastError = true)]
		private static extern short _setForegroundWindow( IntPtr hWnd );

		private Window()
		{
		}

		internal static IntPtr FindWindow( string className, string windowName )
		{
			IntPtr result = _findWindow( className, windowName );

			if ( result == IntPtr.Zero )
			{
				// A missing window class gives IntPtr.Zero instead of an exception. Any other
				// error code throws.
				if ( Marshal.GetLastWin32Error() == Win32Error.ClassDoesNotExist )
					return IntPtr.Zero;

				throw (Win32Error.CreateNativeException());
			}

			return result;
		}
		
		internal static int SendMessage( IntPtr hWnd, ushort msg, ushort wParam, uint  lParam )
		{
			ushort result = _sendMessage( hWnd, msg, wParam, lParam );

			// Any non-zero result throws, so this method only ever returns 0.
			if ( result != 0 )
				throw (Win32Error.CreateNativeException());

			return result;
		}

		internal static bool SetForegroundWindow( IntPtr hWnd )
		{
			return (_setForegroundWindow( hWnd ) != 0);
		}
	}
}
