using System;
using Microsoft.DirectX;

namespace Fenrenex.SDK
{
	/// <summary>
	/// Parameters for the scroll event and delegate.
	/// </summary>
	public class ScrollEventArgs : System.EventArgs
	{
		/// <summary>
		/// The difference in yaw between the current
		/// and last sample.
		/// </summary>
		public float Yaw		= 0;
		/// <summary>
		/// The difference in pitch between the current
		/// and last sample.
		/// </summary>
		public float Pitch		= 0;
		/// <summary>
		/// The difference in roll between the current
		/// and last sample.
		/// </summary>
		public float Roll		= 0;
		/// <summary>
		/// The result of the South vector dotted with
		/// the device North.  Normally this will not
		/// be needed.
		/// </summary>
		public Vector3 Target;
		/// <summary>
		/// Ray vector used to determine scroll direction.  Normally this will not
		/// be needed.
		/// </summary>
		public Vector3 Ray;
		/// <summary>
		/// The direction of the latest sample.
		/// </summary>
		public ScrollDirection Direction = ScrollDirection.None;
		/// <summary>
		/// The speed of the latest sample.
		/// </summary>
		public SpeedZone Zone = SpeedZone.Idle;
	}
}
