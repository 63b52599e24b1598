// Stand-in for Managed DirectX's Vector3, which no registry serves: only what the Fenrenex SDK
// uses, laid out as the native scroll command carries it.
using System.Runtime.InteropServices;

namespace Microsoft.DirectX
{
	[StructLayout(LayoutKind.Sequential)]
	public struct Vector3
	{
		public float X;
		public float Y;
		public float Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}
	}
}
