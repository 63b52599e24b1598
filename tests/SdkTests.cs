/*
 * Runs Tracker and GestureAnalyzer against a four-line sample file named in EMA_SAMPLES. The tests
 * check event payloads, which device a Dispose or finalizer closes, settings read back after being
 * set, and the errors returned on a closed device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Fenrenex.SDK;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The Tracker and the GestureAnalyzer on the device stand-in, which replays the sample file
	/// named in EMA_SAMPLES.
	/// </summary>
	public class SdkTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test starts with the same file of
		/// two track lines, one scroll line and one gesture line.
		/// </summary>
		public SdkTests()
		{
			string samples = Path.Combine(Path.GetTempPath(), "SdkTests-samples.txt");
			File.WriteAllLines(samples, new[] {
				"track 1 2 3 4 5 6 7 8 9 10",
				"scroll 1.5 2.5 3.5 4 5 6 7 8 9 4 7",
				"gesture 2 0",
				"track 11 12 13 14 15 16 17 18 19 20",
			});
			Environment.SetEnvironmentVariable("EMA_SAMPLES", samples);
		}

		/// <summary>
		/// Flattens a sample in field order, so "track 1 2 … 10" compares equal to { 1, …, 10 }.
		/// </summary>
		static float[] Fields(DeviceData d)
		{
			return new[] { d.AccX, d.AccY, d.AccZ, d.AngX, d.AngY, d.AngZ, d.North, d.Pitch, d.Roll, d.Yaw };
		}

		/// <summary>
		/// A Tracker built without a device opens its own and closes it on Dispose; one given a
		/// device leaves that device open.
		/// </summary>
		[Fact]
		public void TrackerDisposesOnlyTheDeviceItOpened()
		{
			var tracker = new Tracker();
			Device own = tracker.Device;
			Assert.True(tracker.Opened);
			Assert.NotEqual(0u, tracker.Handle);
			tracker.Dispose();
			Assert.False(tracker.Opened);
			Assert.Equal(0u, own.Handle);

			var device = new Device(Flags.None);
			tracker = new Tracker(device);
			Assert.Same(device, tracker.Device);
			tracker.Dispose();
			Assert.NotEqual(0u, device.Handle);
			device.Dispose();

			// A tracker that is dropped without Dispose is finalized, which closes its device.
			var thread = new Thread(() => own = new Tracker().Device);
			// Creating the Tracker on another thread leaves nothing reachable but its Device, so
			// the forced collection can finalize the Tracker.
			thread.Start();
			thread.Join();
			GC.Collect();
			GC.WaitForPendingFinalizers();
			Assert.Equal(0u, own.Handle);
		}

		[Fact]
		public void TrackingRaisesTrackWithEachSample()
		{
			using (var tracker = new Tracker()) {
				var samples = new List<float[]>();
				tracker.Track += (sender, e) => samples.Add(Fields(e.deviceData));
				// The events are expected to arrive before EnableTracking returns: one for each of
				// the two track lines.
				Assert.Equal(Error.Ok, tracker.EnableTracking(true));
				Assert.Equal(2, samples.Count);
				Assert.Equal(new float[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 }, samples[0]);
				Assert.Equal(new float[] { 11, 12, 13, 14, 15, 16, 17, 18, 19, 20 }, samples[1]);
			}
		}

		[Fact]
		public void ScrollingAndPollingRaiseScroll()
		{
			using (var tracker = new Tracker(Flags.None)) {
				var scrolls = new List<ScrollEventArgs>();
				tracker.Scroll += (sender, e) => scrolls.Add(e);
				Assert.Equal(Error.Ok, tracker.EnableScrolling(true));
				// After both calls, two Scroll events are expected from the single scroll line.
				Assert.Equal(Error.Ok, tracker.EnablePolling(true));
				Assert.Equal(2, scrolls.Count);
				ScrollEventArgs s = scrolls[1];
				// The scroll line's first three numbers become Yaw, Pitch and Roll, the next six
				// Target and Ray, and its last two, 4 and 7, are expected as Right and UltraFast.
				Assert.Equal(new object[] { ScrollDirection.Right, SpeedZone.UltraFast, 1.5f, 2.5f, 3.5f },
					new object[] { s.Direction, s.Zone, s.Yaw, s.Pitch, s.Roll });
				Assert.Equal(new[] { 4f, 5f, 6f, 7f, 8f, 9f }, new[] { s.Target.X, s.Target.Y, s.Target.Z, s.Ray.X, s.Ray.Y, s.Ray.Z });
			}
		}

		[Fact]
		public void TrackerSettingsReadBackWhatWasSet()
		{
			using (var tracker = new Tracker()) {
				tracker.PollingPeriod = 5;
				tracker.ViewDistance = 2.5f;
				tracker.ZoneAngle = 30f;
				tracker.SpeedZones = new float[] { 0.5f, 1.5f, 2.5f };
				// A nine-element array set after the three-element one is expected to leave the
				// first array in place.
				tracker.SpeedZones = new float[9];
				Assert.Equal(5u, tracker.PollingPeriod);
				Assert.Equal(2.5f, tracker.ViewDistance);
				Assert.Equal(30f, tracker.ZoneAngle);
				Assert.Equal(new[] { 0.5f, 1.5f, 2.5f }, tracker.SpeedZones);
				Assert.Equal(Error.Ok, tracker.ResetViewCenter());
				Assert.Equal(Error.Ok, tracker.EnableKeepAlive(true));
			}
		}

		/// <summary>
		/// On a closed device the static LastError is NotOpen, commands return NotOpen, setters are
		/// ignored and getters return 0 or an empty array.
		/// </summary>
		[Fact]
		public void TrackerOnAClosedDeviceIsNotOpen()
		{
			var device = new Device(Flags.None);
			device.Dispose();
			using (var tracker = new Tracker(device)) {
				Assert.False(tracker.Opened);
				Assert.Equal(Error.NotOpen, Tracker.LastError);
				Assert.Equal(Error.NotOpen, tracker.EnableTracking(true));
				Assert.Equal(Error.NotOpen, tracker.EnableScrolling(true));
				Assert.Equal(Error.NotOpen, tracker.ResetViewCenter());
				tracker.PollingPeriod = 5;
				Assert.Equal(0u, tracker.PollingPeriod);
				Assert.Equal(0f, tracker.ViewDistance);
				Assert.Empty(tracker.SpeedZones);
			}
		}

		/// <summary>
		/// The analyzer shares the tracker's device and raises Track too. The line "gesture 2 0" is
		/// expected as DodgeRight with Small degree.
		/// </summary>
		[Fact]
		public void GestureAnalyzerRaisesGestureAndTrack()
		{
			using (var tracker = new Tracker())
			using (var analyzer = new GestureAnalyzer(tracker.Device)) {
				var gestures = new List<GestureEventArgs>();
				var samples = new List<float[]>();
				analyzer.Gesture += (sender, e) => gestures.Add(e);
				analyzer.Track += (sender, e) => samples.Add(Fields(e.deviceData));
				Assert.Equal(Error.Ok, analyzer.EnableGestureAnalyzer(true));
				Assert.Equal(Error.Ok, analyzer.EnableTracking(true));
				Assert.Equal(Error.Ok, analyzer.EnableKeepAlive(true));
				Assert.Single(gestures);
				Assert.Equal(GestureType.DodgeRight, gestures[0].Gesture);
				Assert.Equal(GestureDegree.Small, gestures[0].Degree);
				Assert.Equal(new float[] { 11, 12, 13, 14, 15, 16, 17, 18, 19, 20 }, samples[1]);
			}
			// An analyzer built from flags owns its device; the extra Dispose from using must then
			// be harmless.
			using (var analyzer = new GestureAnalyzer(Flags.None)) {
				Assert.True(analyzer.Opened);
				Device own = analyzer.Device;
				analyzer.Dispose();
				Assert.Equal(0u, own.Handle);
			}
		}

		/// <summary>
		/// Unlike the Tracker, the analyzer reports NoInterface on a closed device.
		/// </summary>
		[Fact]
		public void GestureAnalyzerOnAClosedDeviceAnswersNoInterface()
		{
			var device = new Device(Flags.None);
			device.Dispose();
			using (var analyzer = new GestureAnalyzer(device)) {
				Assert.False(analyzer.Opened);
				Assert.Equal(Error.NoInterface, GestureAnalyzer.LastError);
				Assert.Equal(Error.NoInterface, analyzer.EnableGestureAnalyzer(true));
				Assert.Equal(Error.NoInterface, analyzer.SetGestureThresholds(GestureDirection.UpAndDown, new GestureThresholds()));
			}
		}

		/// <summary>
		/// AllDirections sets every direction, and a later LeftAndRight call replaces only that
		/// one. GetGestureThresholds fills the object it is given.
		/// </summary>
		[Fact]
		public void GestureThresholdsAreKeptPerDirection()
		{
			using (var analyzer = new GestureAnalyzer()) {
				var got = new GestureThresholds(0, 0, 0);
				Assert.Equal(Error.Ok, analyzer.SetGestureThresholds(GestureDirection.AllDirections, new GestureThresholds(100f, 200, 50)));
				Assert.Equal(Error.Ok, analyzer.SetGestureThresholds(GestureDirection.LeftAndRight, new GestureThresholds(300f, 400, 60)));
				analyzer.GetGestureThresholds(GestureDirection.LeftAndRight, got);
				Assert.Equal(new object[] { 300f, 400, 60 }, new object[] { got.Threshold, got.TimeInterval, got.SettleTime });
				analyzer.GetGestureThresholds(GestureDirection.ForwardAndBackward, got);
				Assert.Equal(new object[] { 100f, 200, 50 }, new object[] { got.Threshold, got.TimeInterval, got.SettleTime });
			}
		}
	}
}
