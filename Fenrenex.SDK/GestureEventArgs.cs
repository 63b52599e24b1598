/*
 * Event payload carrying the type and size of one detected gesture.
 */
using System;
 
namespace Fenrenex.SDK 
{
	public class GestureEventArgs : EventArgs
	{
		public GestureType Gesture;
		public GestureDegree Degree;
		public GestureEventArgs()
		{
		}
	}
}
