using System.Runtime.InteropServices;

namespace Fenrenex.SDK
{
	/// <summary>
	/// One device sample.  Sequential layout so the native library can hand it over as a
	/// pointer to its own struct.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class DeviceData
	{
		public float AccX;
		public float AccY;
		public float AccZ;
		public float AngX;
		public float AngY;
		public float AngZ;
		public float North;
		public float Pitch;
		public float Roll;
		public float Yaw;
	}
}
