/*
 * Message queue whose messages are built as NdisUioDeviceNotification objects from each raw data
 * buffer and its flags.
 */
namespace Quanonor.PocketPC.TheLibrary.NdisUio.Interop
{
	/// <summary>
	/// Fires when a particular device has changed
	/// </summary>
	internal class DeviceNotificationMessageQueue : Quanonor.PocketPC.TheLibrary.Messaging.MessageQueue
	{
		/// <summary>
		/// The name and options pass unchanged to the base queue, and nothing else is set up here.
		/// </summary>
		public DeviceNotificationMessageQueue( string name, Quanonor.PocketPC.TheLibrary.Messaging.MessageQueueOptions options )
			: base(name, options)
		{
			
		}
		
		protected override Quanonor.PocketPC.TheLibrary.Messaging.Message CreateMessage(byte[] data, Quanonor.PocketPC.TheLibrary.Messaging.MessageQueueFlags flags)
		{
			return new NdisUioDeviceNotification(data,flags);
		}
	}
}
