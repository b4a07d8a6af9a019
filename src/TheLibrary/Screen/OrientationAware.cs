using System;

namespace Quanonor.PocketPC.TheLibrary.Screen
{
	/// <summary>
	/// Size, scale and orientation of the primary screen, for forms that lay themselves out on a
	/// 240 by 320 logical screen.
	/// </summary>
	public sealed class OrientationAware
	{
		private OrientationAware()
		{
		}

		public static int GetScreenWidth()
		{
			return System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
		}

		public static int GetScreenHeight()
		{
			return System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
		}

		/// <summary>
		/// Physical pixels per logical pixel: the short side over 240, at least 1 (QVGA 1, VGA 2).
		/// </summary>
		public static int GetFactor()
		{
			return Math.Max(1, Math.Min(GetScreenWidth(), GetScreenHeight()) / 240);
		}

		public static ScreenOrientation GetOrientation()
		{
			int width = GetScreenWidth();
			int height = GetScreenHeight();
			int shortSide = Math.Min(width, height);
			int shape = (height > width) ? 0 : ((height < width) ? 1 : 2);

			if (shortSide == 240)
				return (ScreenOrientation)((int)ScreenOrientation.QvgaPortrait + shape);
			if (shortSide == 480)
				return (ScreenOrientation)((int)ScreenOrientation.VgaPortrait + shape);
			return ScreenOrientation.Unknown;
		}
	}
}
