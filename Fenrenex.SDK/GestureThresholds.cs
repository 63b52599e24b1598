/*
 * Threshold settings passed to native code with sequential layout, so the field order matters; the
 * parameterless constructor keeps the defaults 250.0, 300 and 150.
 */
using System.Runtime.InteropServices;

namespace Fenrenex.SDK
{	
	[StructLayout(LayoutKind.Sequential, Pack=8)]
	public class GestureThresholds
	{		
		public float Threshold = 250.0f;
		public int TimeInterval = 300;				
		public int SettleTime = 150;
		
		public GestureThresholds()
		{
		}

        public GestureThresholds(float Threshold, int TimeInterval, int SettleTime)
		{
			this.Threshold = Threshold;
			this.TimeInterval = TimeInterval;
			this.SettleTime = SettleTime;
		}
	}
}
