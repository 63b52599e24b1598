/*
 * Selects which thresholds GetGestureThresholds and SetGestureThresholds read or write.
 */
namespace Fenrenex.SDK
{
	public enum GestureDirection : int
	{
		UpAndDown,
		LeftAndRight,
		ForwardAndBackward,
		AllDirections
	}
}
