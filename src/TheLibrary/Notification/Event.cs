namespace Quanonor.PocketPC.TheLibrary.Notification
{
	/// <summary>
	/// System events an event trigger waits for.
	/// </summary>
	public enum Event : uint
	{
		None = 0,
		TimeChange = 1,
		SyncEnd = 2,
		OnACPower = 3,
		OffACPower = 4,
		NetConnect = 5,
		NetDisconnect = 6,
		DeviceChange = 7,
		IRDiscovered = 8,
		RS232Detected = 9,
		RestoreEnd = 10,
		Wakeup = 11,
		TimeZoneChange = 12,
		MachineNameChange = 13
	}
}
