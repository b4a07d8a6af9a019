using System;
using System.Text;
using Microsoft.Win32;
using System.Windows.Forms;
using Quanonor.PocketPC.TheLibrary.Memory;

namespace Quanonor.PocketPC.TheLibrary.Diagnostics
{
	[Obsolete]
	public class Process
	{
		#region Public Constructor

		public Process()
		{
		}

		#endregion

		#region Public Properties

		public IntPtr Handle
		{
			get { return _handle; }
		}

		public int Id
		{
			get { return (int) _id; }
		}

		public ProcessStartInfo StartInfo
		{
			get
			{
				if (_startInfo == null)
					_startInfo = new ProcessStartInfo();

				return _startInfo;
			}
			set { _startInfo = value; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Runs the native create-process call with a 16-byte fixed buffer that receives the
		/// process information. Throws the native error on failure.
		/// </summary>
		public void Start()
		{
			byte[] bytes;
			using(LocalHandle handle = new LocalHandle(AllocFlags.Fixed, 16))
			{
				if (!NativeMethods._createProcess(StartInfo.FileName, StartInfo.Arguments, IntPtr.Zero,IntPtr.Zero,false,0, IntPtr.Zero, null, IntPtr.Zero, handle.Pointer))
					throw Win32Error.CreateNativeException();
			
				bytes = handle.GetBytes();
			}
			
			// Offset 0 is read as the process handle and offset 8 as the process id, each as a
			// 32-bit value. The thread handle at offset 4 is not kept, so it is closed.
			_handle = new IntPtr(BitConverter.ToInt32(bytes, 0));
			NativeMethods.CloseHandle(new IntPtr(BitConverter.ToInt32(bytes, 4)));
			_id = BitConverter.ToUInt32(bytes, 8);
		}

		#endregion

		#region Private Fields

		private IntPtr _handle;
		private uint _id;
		private ProcessStartInfo _startInfo;

		#endregion
	}
}
