/*
 * Formats a byte array as a hex dump with 16 bytes per row: two-digit hex values with a dash after
 * the eighth, then a text column, then CRLF. An empty array yields an empty string.
 */
using System;
using System.Text;

namespace Quanonor.PocketPC.TheLibrary
{
    /// <summary>
    /// Formats bytes as a hex dump.
    /// </summary>
    public sealed class StringHelper
    {
        private StringHelper()
        {
        }

        public static string ToString(byte[] buffer)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < buffer.Length; i += 16)
            {
                // The last row pads missing bytes with blanks so the text column stays aligned. A
                // 20-byte array gives two rows, the second with 4 hex values and 12 blank slots.
                for (int j = i; j < (i + 16); j++)
                {
                    if (j < buffer.Length)
                        sb.Append(buffer[j].ToString("X2"));
                    else
                        sb.Append("  ");
                    if (j == (i + 7))
                        sb.Append("-");
                    else
                        sb.Append(" ");
                }

                sb.Append("   ");

                for (int j = i; j < (i + 16) && j < buffer.Length; j++)
                {
                    // The cast maps each byte to the same code point. Only letters and digits
                    // appear as themselves; spaces, punctuation and control bytes show as '.'.
                    char c = (char)buffer[j];
                    if (Char.IsLetterOrDigit(c))
                        sb.Append(c);
                    else
                        sb.Append(".");
                }
                sb.Append("\r\n");
            }
            return sb.ToString();
        }
    }
}
