/*
 * Callback signature for handlers receiving CycleWlanPowerStateChangedEventArgs.
 */
namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
	public delegate void CycleWlanPowerStateChangedEventHandler( object sender, CycleWlanPowerStateChangedEventArgs args );
}
