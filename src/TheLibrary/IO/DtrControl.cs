namespace Quanonor.PocketPC.TheLibrary.IO
{
	/// <summary>
	/// DTR flow control of the serial settings block.
	/// </summary>
	public enum DtrControl
	{
		Disable = 0,
		Enable = 1,
		Handshake = 2
	}
}
