namespace Quanonor.PocketPC.TheLibrary.IO
{
	/// <summary>
	/// Baud rates of the serial settings block; each value is the rate itself.
	/// </summary>
	public enum DcbBaudRate : uint
	{
		Cbr110 = 110,
		Cbr300 = 300,
		Cbr600 = 600,
		Cbr1200 = 1200,
		Cbr2400 = 2400,
		Cbr4800 = 4800,
		Cbr9600 = 9600,
		Cbr14400 = 14400,
		Cbr19200 = 19200,
		Cbr38400 = 38400,
		Cbr56000 = 56000,
		Cbr57600 = 57600,
		Cbr115200 = 115200,
		Cbr128000 = 128000,
		Cbr256000 = 256000
	}
}
