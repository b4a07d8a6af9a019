namespace Quanonor.PocketPC.TheLibrary.Screen
{
	/// <summary>
	/// Screen class (QVGA 240 short side, VGA 480) and shape. Other sizes are Unknown.
	/// </summary>
	public enum ScreenOrientation
	{
		Unknown,
		QvgaPortrait,
		QvgaLandscape,
		QvgaSquare,
		VgaPortrait,
		VgaLandscape,
		VgaSquare
	}
}
