namespace Fenrenex.SDK
{
	/// <summary>
	/// Result of a native call.  The values must match the codes of the native libraries.
	/// </summary>
	public enum Error : uint {
		Ok			= 0,
		Success		= 0,
		NotOpen		= 1,
		NoInterface	= 2
	};
}
