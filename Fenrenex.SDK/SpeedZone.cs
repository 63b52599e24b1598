namespace Fenrenex.SDK
{
	/// <summary>
	/// Speed of a scroll event.  Good idea to
	/// use these names instead of the integer values.
	/// </summary>
	public enum SpeedZone {
		/// <summary>
		/// Numbers match the native zones, from zero idle to seven fastest.
		/// </summary>
		Idle		= 0,
		VerySlow	= 1,
		Slow		= 2,
		SomewhatSlow	= 3,
		SomewhatFast = 4,
		Fast		= 5,
		VeryFast	= 6,
		UltraFast	= 7
	};
}
