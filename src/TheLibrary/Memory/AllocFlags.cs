using System;

namespace Quanonor.PocketPC.TheLibrary.Memory
{
	/// <summary>
	/// LocalAlloc flags.
	/// </summary>
	[Flags]
	public enum AllocFlags : uint
	{
		Fixed = 0x0000,
		ZeroInit = 0x0040
	}
}
