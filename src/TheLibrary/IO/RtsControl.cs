namespace Quanonor.PocketPC.TheLibrary.IO
{
	/// <summary>
	/// RTS flow control of the serial settings block.
	/// </summary>
	public enum RtsControl
	{
		Disable = 0,
		Enable = 1,
		Handshake = 2,
		Toggle = 3
	}
}
