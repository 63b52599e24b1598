namespace Fenrenex.SDK
{
	/// <summary>
	/// Options the device is opened with.
	/// </summary>
	public enum Flags : uint {
		None		= 0
	};
}
