using System;

namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
	/// <summary>
	/// The step a power cycle has reached.
	/// </summary>
	public class CycleWlanPowerStateChangedEventArgs : EventArgs
	{
		private CycleWlanPowerState _state;

		public CycleWlanPowerStateChangedEventArgs( CycleWlanPowerState state )
		{
			_state = state;
		}

		public CycleWlanPowerState State
		{
			get
			{
				return( _state );
			}
		}
	}
}
