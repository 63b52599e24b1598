/*
 * Main starts the debug log, opens a Tracker and a GestureAnalyzer that shares the tracker's
 * device, and attaches handlers that print every Track, Scroll and Gesture event. It then enables
 * tracking, scrolling and gesture analysis and prints the Error each call returns.
 */
using System;
using Debugging;
using Fenrenex.SDK;

namespace Example
{
	/// <summary>
	/// Opens a Tracker and a GestureAnalyzer on its device, and prints and logs every event.
	/// </summary>
	class Program
	{
		/// <summary>
		/// Writes to the console and to MyDebug's log; the log only receives lines after StartDebug
		/// has run.
		/// </summary>
		static void Print(string line)
		{
			Console.WriteLine(line);
			MyDebug.Log(line);
		}

		static void Main(string[] args)
		{
			MyDebug.StartDebug("FenrenexExample");
			// The analyzer is declared inside the tracker's using, so it is disposed before the
			// tracker that owns the device.
			using (Tracker tracker = new Tracker())
			using (GestureAnalyzer analyzer = new GestureAnalyzer(tracker.Device)) {
				tracker.Track += (sender, e) => {
					DeviceData d = e.deviceData;
					Print($"Track: Acc {d.AccX} {d.AccY} {d.AccZ} Ang {d.AngX} {d.AngY} {d.AngZ} North {d.North} Pitch {d.Pitch} Roll {d.Roll} Yaw {d.Yaw}");
				};
				tracker.Scroll += (sender, e) => Print($"Scroll: {e.Direction} {e.Zone} Yaw {e.Yaw} Pitch {e.Pitch} Roll {e.Roll} Target {e.Target.X} {e.Target.Y} {e.Target.Z} Ray {e.Ray.X} {e.Ray.Y} {e.Ray.Z}");
				analyzer.Gesture += (sender, e) => Print($"Gesture: {e.Gesture} {e.Degree}");
				Print($"Tracker opened: {tracker.Opened}, gesture analyzer opened: {analyzer.Opened}");
				Print($"EnableTracking: {tracker.EnableTracking(true)}");
				Print($"EnableScrolling: {tracker.EnableScrolling(true)}");
				Print($"EnableGestureAnalyzer: {analyzer.EnableGestureAnalyzer(true)}");
			}
		}
	}
}
