using System;

namespace Quanonor.PocketPC.TheLibrary.Diagnostics
{
	/// <summary>
	/// Flags of a power requirement. Name says the device is given by its name.
	/// </summary>
	[Flags]
	public enum PowerRequirementFlags : uint
	{
		Name = 0x00000001,
		Force = 0x00001000
	}
}
