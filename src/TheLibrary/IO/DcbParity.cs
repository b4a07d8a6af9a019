namespace Quanonor.PocketPC.TheLibrary.IO
{
	/// <summary>
	/// Parity of the serial settings block.
	/// </summary>
	public enum DcbParity : byte
	{
		None = 0,
		Odd = 1,
		Even = 2,
		Mark = 3,
		Space = 4
	}
}
