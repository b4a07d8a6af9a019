using System;

namespace Quanonor.PocketPC.TheLibrary.Registry
{
	[Obsolete]
	public sealed class Registry
	{
		#region Private Constructor

		private Registry() {}

		#endregion

		#region Public Fields

		/// <summary>
		/// Each root key wraps the predefined hive constant as its handle value. These instances
		/// are created once and shared by all callers, so disposing one does nothing.
		/// </summary>
		public static readonly RegistryKey ClassesRoot = new RootKey(new IntPtr((int) Microsoft.Win32.RegistryHive.ClassesRoot));
		public static readonly RegistryKey CurrentUser = new RootKey(new IntPtr((int) Microsoft.Win32.RegistryHive.CurrentUser));
		public static readonly RegistryKey LocalMachine = new RootKey(new IntPtr((int) Microsoft.Win32.RegistryHive.LocalMachine));
		public static readonly RegistryKey Users = new RootKey(new IntPtr((int) Microsoft.Win32.RegistryHive.Users));

		#endregion

		private sealed class RootKey : RegistryKey
		{
			internal RootKey(IntPtr handle) : base(handle) {}

			protected override void Dispose(bool disposing) {}
		}
	}
}
