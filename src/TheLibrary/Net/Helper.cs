using System;
using System.Text;

namespace Quanonor.PocketPC.TheLibrary.Net
{
	/// <summary>
	/// Static helpers for Net.
	/// </summary>
	public sealed class Helper
	{
		private Helper()
		{
		}

		/// <summary>
		/// Get a string from a byte array using a text encoding.
		/// </summary>
		/// <param name="encoding">Text encoding to use.</param>
		/// <param name="data">Bytes to decode.</param>
		/// <param name="index">First index to decode from.</param>
		/// <param name="count">Maximum number of bytes to decode.</param>
		/// <returns>The decoded text.  Note that if null characters are
		/// included in the string, only the text before the null character
		/// is returned.</returns>
		public static string GetNullTerminatedString(Encoding encoding, byte[] data, int index, int count)
		{
			// All count bytes are decoded before cutting, so only a decoded NUL character ends the
			// text: "AB\0CD" gives "AB".
			string s = encoding.GetString(data, index, count);
			int end = s.IndexOf('\0');
			return end < 0 ? s : s.Substring(0, end);
		}
	}
}
