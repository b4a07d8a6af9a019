using System;
using System.Runtime.InteropServices;
using Quanonor.PocketPC.TheLibrary.Memory;

namespace Quanonor.PocketPC.TheLibrary.Notification.Interop
{
	/// <summary>
	/// Native layout: action flags, pointers to the dialog title, dialog text and sound (UTF-16,
	/// each read as a 32-bit value), then the sound count.
	/// </summary>
	internal class UserNotification
	{
		private Action _actionFlags;
		private string _dialogTitle;
		private string _dialogText;
		private string _sound;
		private uint _maxSound;

		internal UserNotification(IntPtr ptr)
		{
			_actionFlags = (Action)Enum.ToObject(typeof(Action), (uint)Marshal.ReadInt32(ptr, 0));
			_dialogTitle = LocalHandle.FromWCharPointer(new IntPtr(Marshal.ReadInt32(ptr, 4)));
			_dialogText = LocalHandle.FromWCharPointer(new IntPtr(Marshal.ReadInt32(ptr, 8)));
			_sound = LocalHandle.FromWCharPointer(new IntPtr(Marshal.ReadInt32(ptr, 12)));
			_maxSound = (uint)Marshal.ReadInt32(ptr, 16);
		}

		public Action ActionFlags
		{
			get { return _actionFlags; }
		}

		public string DialogTitle
		{
			get { return _dialogTitle; }
		}

		public string DialogText
		{
			get { return _dialogText; }
		}

		public string Sound
		{
			get { return _sound; }
		}

		public uint MaxSound
		{
			get { return _maxSound; }
		}
	}
}
