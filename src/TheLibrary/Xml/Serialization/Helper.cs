namespace Quanonor.PocketPC.TheLibrary.Xml.Serialization
{
    /// <summary>
    /// Helper methods for serialized values.
    /// </summary>
    public sealed class Helper
    {
        private Helper()
        {
        }

        /// <summary>
        /// Compares two string arrays item by item. Two null arrays are equal; a null array differs
        /// from any other, including an empty one.
        /// </summary>
        public static bool IsDifferent(string[] a, string[] b)
        {
            if (a == null || b == null)
            {
                return a != b;
            }
            if (a.Length != b.Length)
            {
                return true;
            }
            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                {
                    return true;
                }
            }
            return false;
        }
    }
}
