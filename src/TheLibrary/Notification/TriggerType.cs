namespace Quanonor.PocketPC.TheLibrary.Notification
{
	/// <summary>
	/// What starts a notification.
	/// </summary>
	public enum TriggerType : uint
	{
		Event = 1,
		Time = 2,
		Period = 3,
		ClassicTime = 4
	}
}
