namespace Quanonor.PocketPC.TheLibrary.Diagnostics
{
	/// <summary>
	/// Device power states: D0 is full power, D4 is off.
	/// </summary>
	public enum PowerState : int
	{
		D0 = 0,
		D1,
		D2,
		D3,
		D4
	}
}
