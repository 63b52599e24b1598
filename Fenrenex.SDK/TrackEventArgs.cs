using System;

namespace Fenrenex.SDK
{
	/// <summary>
	/// Event arguments for a track event
	/// </summary>
	public class TrackEventArgs : System.EventArgs
	{
		/// <summary>
		/// Copied field by field from the native sample, so it does not alias the callback
		/// argument.
		/// </summary>
		public DeviceData deviceData;
	}
}
