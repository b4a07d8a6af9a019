/*
 * Three values: no movement, up, or down.
 */
namespace Quanonor.PocketPC.Wireless.Hitchhiker
{
	public enum Direction {
		
		Still,
		Up,
		Down,
	}
}
