/*
 * Stages of a WLAN power cycle: off, unbind, on, bind, finish.
 */
namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
	public enum CycleWlanPowerState {
		
		Initial,
		TurningOff,
		Unbinding,
		TurningOn,
		Binding,
		Finish
	}
}
