using System;
using System.Runtime.InteropServices;

namespace Quanonor.PocketPC.TheLibrary.Notification.Interop
{
	/// <summary>
	/// Native layout: notification handle, status, then pointers to the trigger and to the user
	/// notification, each read as a 32-bit value. A zero pointer leaves its part null.
	/// </summary>
	internal class NotificationInfoHeader
	{
		private IntPtr _handle;
		private uint _status;
		private NotificationTrigger _notificationTrigger;
		private UserNotification _userNotification;

		internal NotificationInfoHeader(IntPtr ptr)
		{
			_handle = new IntPtr(Marshal.ReadInt32(ptr, 0));
			_status = (uint)Marshal.ReadInt32(ptr, 4);
			IntPtr trigger = new IntPtr(Marshal.ReadInt32(ptr, 8));
			IntPtr userNotification = new IntPtr(Marshal.ReadInt32(ptr, 12));
			if (trigger != IntPtr.Zero)
				_notificationTrigger = new NotificationTrigger(trigger);
			if (userNotification != IntPtr.Zero)
				_userNotification = new UserNotification(userNotification);
		}

		public IntPtr Handle
		{
			get { return _handle; }
		}

		public uint Status
		{
			get { return _status; }
		}

		public NotificationTrigger NotificationTrigger
		{
			get { return _notificationTrigger; }
		}

		public UserNotification UserNotification
		{
			get { return _userNotification; }
		}
	}
}
