using System;

namespace Quanonor.PocketPC.TheLibrary.Messaging
{
	/// <summary>
	/// Flags of a message queue and of a message. Alert marks an alert message.
	/// </summary>
	[Flags]
	public enum MessageQueueFlags : uint
	{
		None = 0,
		Alert = 1
	}
}
