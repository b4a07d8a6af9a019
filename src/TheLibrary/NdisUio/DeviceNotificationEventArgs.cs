/*
 * Wraps a device notification record as event arguments. Each property and the status-buffer
 * method read from the record stored at construction.
 */
using System;
using System.Windows.Forms;
using Quanonor.PocketPC.TheLibrary.NdisUio.Interop;

namespace Quanonor.PocketPC.TheLibrary.NdisUio
{
  public class DeviceNotificationEventArgs : EventArgs
  {
    NdisUioDeviceNotification _notification;

    internal DeviceNotificationEventArgs(NdisUioDeviceNotification notification)
    {
      this._notification = notification;
    }

    public NotificationType NotificationType
    {
      get
      {
        return _notification.NotificationType;
      }
    }

    public string DeviceName
    {
      get
      {
        return _notification.DeviceName;
      }
    }

    /// <summary>
    /// Delegates to the wrapped notification on every call.
    /// </summary>
    public byte[] GetStatusBuffer()
    {
      return _notification.GetStatusBuffer();
    }
  }
}
