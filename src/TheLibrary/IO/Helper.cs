using System.IO;

namespace Quanonor.PocketPC.TheLibrary.IO
{
	/// <summary>
	/// Helper methods for IO
	/// </summary>
	public sealed class Helper
	{
		private Helper()
		{
		}

		/// <summary>
		/// Try to create the directory if it doesn't exist already.
		/// </summary>
		/// <param name="di"></param>
		public static void CreateDirectoryRecursive(DirectoryInfo di)
		{
			// Ancestors are created first, from the outermost down. Recursion stops at the first
			// directory that already exists.
			if (! Directory.Exists(di.FullName))
			{
				CreateDirectoryRecursive(di.Parent);
				di.Create();
			}
		}
	}
}
