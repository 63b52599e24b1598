namespace Fenrenex.SDK
{
	/// <summary>
	/// Direction of a scroll event.  Good idea to
	/// use these names instead of the integer values.
	/// </summary>
	public enum ScrollDirection {
		/// <summary>
		/// The values must match the numbers in the native scroll command.
		/// </summary>
		None		= 0,
		Left		= 1,
		UpperLeft	= 2,
		LowerLeft	= 3,
		Right		= 4,
		UpperRight	= 5,
		LowerRight	= 6,
		Up			= 7,
		Down		= 8
	};
}
