/*
 * Wraps a notification header as a read-only view: trigger details come straight from the header's
 * trigger, while the user-notification fields fall back to fixed defaults when the header carries
 * no user notification.
 */
namespace Quanonor.PocketPC.TheLibrary.Notification
{
	using System;
	using Quanonor.PocketPC.TheLibrary.Notification.Interop;

	public class NotificationInfo
	{
		private NotificationInfoHeader _header;

		/// <summary>
		/// Keeps the given header and reads it on every property access, so no values are captured
		/// here.
		/// </summary>
		internal NotificationInfo(NotificationInfoHeader header)
		{
			_header = header;
		}

		public IntPtr Handle
		{
			get { return _header.Handle; }
		}

		public bool IsSignalled
		{
			// Only a status of exactly 1 counts as signalled; any other value reads as false.
			get { return _header.Status == 1; }
		}

		public TriggerType TriggerType
		{
			get { return _header.NotificationTrigger.Type; }
		}

		public Event Event
		{
			get { return _header.NotificationTrigger.Event; }
		}

		public string Application
		{
			get { return _header.NotificationTrigger.Application; }
		}

		public string Arguments
		{
			get { return _header.NotificationTrigger.Arguments; }
		}

		public DateTime StartTime
		{
			get { return _header.NotificationTrigger.StartTime; }
		}

		public DateTime EndTime
		{
			get { return _header.NotificationTrigger.EndTime; }
		}

		public Action Action
		{
			// With no user notification this reports Action.None, and the properties below return
			// an empty string, or 0 for MaxSound, in the same case.
			get
			{
				if (_header.UserNotification == null)
					return Action.None;
				else
					return _header.UserNotification.ActionFlags;
			}
		}

		public string DialogTitle
		{
			get
			{
				if (_header.UserNotification == null)
					return "";
				else
					return _header.UserNotification.DialogTitle;
			}
		}

		public string DialogText
		{
			get
			{
				if (_header.UserNotification == null)
					return "";
				else
					return _header.UserNotification.DialogText;
			}
		}

		public string Sound
		{
			get
			{
				if (_header.UserNotification == null)
					return "";
				else
					return _header.UserNotification.Sound;
			}
		}

		public int MaxSound
		{
			get
			{
				if (_header.UserNotification == null)
					return 0;
				else
					return (int)_header.UserNotification.MaxSound;
			}
		}
	}
}
