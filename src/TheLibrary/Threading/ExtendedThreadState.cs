namespace Quanonor.PocketPC.TheLibrary.Threading
{
	/// <summary>
	/// Life of an ExtendedThread, in order.
	/// </summary>
	public enum ExtendedThreadState
	{
		Unstarted,
		Running,
		Interrupting,
		Terminated
	}
}
