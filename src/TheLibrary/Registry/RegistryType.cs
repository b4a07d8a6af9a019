namespace Quanonor.PocketPC.TheLibrary.Registry
{
	/// <summary>
	/// Registry value types.
	/// </summary>
	public enum RegistryType : uint
	{
		REG_NONE = 0,
		REG_SZ = 1,
		REG_EXPAND_SZ = 2,
		REG_BINARY = 3,
		REG_DWORD = 4,
		REG_MULTI_SZ = 7
	}
}
