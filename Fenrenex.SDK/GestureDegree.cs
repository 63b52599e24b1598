/*
 * Size of a detected gesture, as reported by the native gesture callback.
 */
namespace Fenrenex.SDK
{
	public enum GestureDegree : int
	{
		Small = 0,
		Medium,
		Large
	}
}
