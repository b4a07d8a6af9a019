/*
 * Carries the details of one device interface notification to event handlers, exposing read-only
 * the device class, attach state and name of the wrapped DevDetail value.
 */
using System;

namespace Quanonor.PocketPC.TheLibrary.PowerManagement
{
	/// <summary>
	/// Summary description for DeviceInterfaceNotificationEventArgs.
	/// </summary>
	public class DeviceInterfaceNotificationEventArgs : EventArgs
	{
		private Interop.DevDetail _detail;

		internal DeviceInterfaceNotificationEventArgs( Interop.DevDetail detail)
		{
			_detail = detail;
		}

		public System.Guid DeviceClass
		{
			get {return _detail.DeviceClass;}
		}

		public bool IsAttached
		{
			get {return _detail.IsAttached;}
		}

		public string Name
		{
			get {return _detail.Name;}
		}
	}
}
