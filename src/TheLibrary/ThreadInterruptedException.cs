/*
 * An exception type that adds no members beyond a parameterless constructor.
 */
using System;

namespace Quanonor.PocketPC.TheLibrary
{
	public class ThreadInterruptedException : Exception
	{
		#region Public Constructor

		public ThreadInterruptedException() : base()
		{
		}

		#endregion
	}
}
