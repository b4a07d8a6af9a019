/*
 * Callback signature for handlers that receive DeviceNotificationEventArgs.
 */
namespace Quanonor.PocketPC.TheLibrary.NdisUio
{
	public delegate void DeviceNotificationEventHandler( object sender, DeviceNotificationEventArgs args );
}
