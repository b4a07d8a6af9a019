namespace Quanonor.PocketPC.TheLibrary.Registry
{
	/// <summary>
	/// Options of a key being created.
	/// </summary>
	public enum RegistryOption : uint
	{
		REG_OPTION_RESERVED = 0
	}
}
