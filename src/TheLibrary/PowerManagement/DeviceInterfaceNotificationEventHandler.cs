/*
 * Callback signature for handlers that receive DeviceInterfaceNotificationEventArgs.
 */
namespace Quanonor.PocketPC.TheLibrary.PowerManagement
{
	public delegate void DeviceInterfaceNotificationEventHandler( object sender, DeviceInterfaceNotificationEventArgs args );
}
