/*
 * Gesture kinds from the native callback; the implicit values run from 0 to 7, with None at 6.
 */
namespace Fenrenex.SDK
{
    public enum GestureType : int
	{
		Jump,
		Crouch,
		DodgeRight,
		DodgeLeft,
		MoveForward,
		MoveBackward,
		None,
		All
	}
}
