/*
 * Shares one ImageAttributes that draws cyan as transparent, and loads bitmaps from embedded
 * resources.
 */
using System.IO;
using System.Reflection;
using System.Drawing;
using System.Drawing.Imaging;

namespace Quanonor.PocketPC.TheLibrary.Windows.Forms
{
	class Helper
	{
		public static readonly ImageAttributes CyanImageAttributes;

		static Helper()
		{
			CyanImageAttributes = new ImageAttributes();
			CyanImageAttributes.SetColorKey(Color.Cyan, Color.Cyan);
		}

		/// <summary>
		/// Load bitmap from embedded resources.
		/// </summary>
		/// <param name="resourceName"></param>
		/// <returns></returns>
		public static Bitmap LoadBitmapFromResources(string resourceName)
		{
			// Resources are looked up in the assembly that calls this method, not in this library.
			Stream s = Assembly.GetCallingAssembly().GetManifestResourceStream(resourceName);
			try
			{
				return new Bitmap(s);
			}
			finally
			{
				s.Close();
			}
		}
	}
}
