namespace Quanonor.PocketPC.TheLibrary.IO
{
	/// <summary>
	/// Stop bits of the serial settings block.
	/// </summary>
	public enum DcbStopBits : byte
	{
		One = 0,
		OnePointFive = 1,
		Two = 2
	}
}
