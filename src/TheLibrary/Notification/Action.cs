using System;

namespace Quanonor.PocketPC.TheLibrary.Notification
{
	/// <summary>
	/// How a user notification shows itself.
	/// </summary>
	[Flags]
	public enum Action : uint
	{
		None = 0x00,
		Led = 0x01,
		Vibrate = 0x02,
		Dialog = 0x04,
		Sound = 0x08,
		Repeat = 0x10,
		Private = 0x20
	}
}
