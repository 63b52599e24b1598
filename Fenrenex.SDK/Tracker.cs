using System;
using System.Runtime.InteropServices;
using System.Collections;
using Microsoft.DirectX;

namespace Fenrenex.SDK
{
	/// <summary>
	/// Head tracker opened on a device.
	/// </summary>
	public class Tracker: IDisposable
	{
		/// <summary>
		/// Delegate for the scroll event of a Tracker object.
		/// </summary>
		public delegate void ScrollEventHandler(object sender, ScrollEventArgs e);

		/// <summary>
		/// Delegate for the track event of a Tracker object.
		/// </summary>
		public delegate void TrackEventHandler(object sender, TrackEventArgs e);

		// Managed object members...
		public event ScrollEventHandler Scroll;
		public event TrackEventHandler Track;
		/// <summary>
		/// Raises Scroll only when a handler is attached.
		/// </summary>
		protected virtual void OnScroll(ScrollEventArgs e)
		{
			if (Scroll != null) {
				Scroll(this, e);
			}
		}
		protected virtual void OnTrack(TrackEventArgs e)
		{
			if (Track != null) {
				Track(this, e);
			}
		}
		//
		// Unmanaged object members...
		//

		[DllImport("EMATracker_DLL.dll")]
		static extern uint CloseTracker(uint handle);
		[DllImport("EMATracker_DLL.dll")]
		static extern uint OpenTracker(uint handle);
		[DllImport("EMATracker_DLL.dll")]
		static extern uint EnableMouseTracking(uint handle, int enable);
		[DllImport("EMATracker_DLL.dll")]
		static extern uint EnablePolling(uint handle, int enable);
		[DllImport("EMATracker_DLL.dll")]
		static extern uint EnableScrolling(uint handle, int enable);
		[DllImport("EMATracker_DLL.dll")]
		static extern uint EnableTracking(uint handle, int enable);
		[DllImport("EMATracker_DLL.dll")]
		static extern uint EnableKeepAlive(uint handle, int enable);
		[DllImport("EMATracker_DLL.dll")]
		static extern uint GetPollingPeriod(uint handle, ref uint speed);
		[DllImport("EMATracker_DLL.dll")]
		static extern uint GetSpeedZones(uint handle, float[] zones, ref int total);
		[DllImport("EMATracker_DLL.dll")]
		static extern uint GetViewDistance(uint handle, ref float distance);
		[DllImport("EMATracker_DLL.dll")]
		static extern uint GetZoneAngle(uint handle, ref float angle);
		[DllImport("EMATracker_DLL.dll")]
		static extern uint ResetViewCenter(uint handle);
		[DllImport("EMATracker_DLL.dll")]
		static extern uint SetScrollCallback(uint handle, ScrollCallback callback, uint param);
		[DllImport("EMATracker_DLL.dll")]
		static extern uint SetTrackCallback(uint handle, TrackCallback callback, uint param);
		[DllImport("EMATracker_DLL.dll")]
		static extern uint SetPollingPeriod(uint handle, uint speed);
		[DllImport("EMATracker_DLL.dll")]
		static extern uint SetSpeedZones(uint handle, float[] speedZones, int total);
		[DllImport("EMATracker_DLL.dll")]
		static extern uint SetViewDistance(uint handle, float distance);
		[DllImport("EMATracker_DLL.dll")]
		static extern uint SetZoneAngle(uint handle, float angle);
		[DllImport("EMADevice_DLL.dll")]
		static extern void Close(uint handle);
		[DllImport("EMADevice_DLL.dll")]
		static extern uint GetLastError();

		/// <summary>
		/// The native side calls this with the key passed at registration, not with the Tracker
		/// itself.
		/// </summary>
		delegate uint ScrollCallback(
			ScrollCommand command,
			uint instanceKey
			);

		/// <summary>
		/// Layout must match the native scroll command, so field order and types here cannot
		/// change.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		class ScrollCommand
		{
			public float Yaw			= 0;
			public float Pitch			= 0;
			public float Roll			= 0;
			/// <summary>
			/// Vectors start at zero so an unset target or ray reads as the origin.
			/// </summary>
			public Vector3 Target		= zeroVector;
			public Vector3 Ray			= zeroVector;
			public ScrollDirection Direction = ScrollDirection.None;
			public SpeedZone Zone = SpeedZone.Idle;
		}

		/// <summary>
		/// Zero means not open; every wrapper method tests it before calling native code.
		/// </summary>
		uint handle = 0;
		/// <summary>
		/// Held in instance fields so the delegates stay alive as long as the Tracker is.
		/// </summary>
		ScrollCallback scrollCallback = new ScrollCallback(ScrollDelegate);
		TrackCallback trackCallback = new TrackCallback(TrackDelegate);
		Device device = null;
		/// <summary>
		/// Only a device this object made is disposed by it; a caller's device is left alone.
		/// </summary>
		bool createdDevice = false;
		/// <summary>
		/// This tracker's key in the static table, removed again when it is closed or finalized.
		/// </summary>
		uint instanceKey = 0;
		static Vector3 zeroVector = new Vector3(0, 0, 0);

		/// <summary>
		/// Passing a null device creates one from the flags, and then this Tracker owns it.
		/// </summary>
		private Tracker(Device device, Flags flags)
		{
			// Handle is always zero here for a new object, so this close never runs.
			if (handle != 0) { // Close it...
				CloseTracker(handle);
				handle = 0;
			}
			lock (this) {
				if (device == null) {
					this.device = new Device(flags);
					if (this.device != null) {
						createdDevice = true;
					}
				}
				else {
					this.device = device;
				}
				if (this.device != null) {
					// On failure the handle stays zero and Opened reports false; no exception is
					// thrown.
					handle = OpenTracker(this.device.Handle);
					if (Opened) {
						// Each opened tracker gets a fresh key, so callbacks can find it in the
						// static table.
						key++;
						instanceKey = key;
						instances.Add(key, new WeakReference(this));
						Error rc = SetScrollCallback(scrollCallback, key);
						if (rc != Error.Success) {
							// If either callback cannot be registered the tracker is closed and
							// Opened becomes false; its key leaves the table on Dispose or finalize.
							CloseTracker(handle);
							handle = 0;
						}
						// Runs even after a failed scroll registration; with the handle then zero
						// it returns NotOpen and closes nothing twice.
						rc = SetTrackCallback(trackCallback, key);
						if (rc != Error.Success) {
							CloseTracker(handle);
							handle = 0;
						}
					}
				}
			}
		}
		/// <summary>
		/// The native handle of the tracker.
		/// </summary>
		public uint Handle
		{
			get { return handle; }
		}

		public Device Device
		{
			get { return device; }
		}

		private Error SetScrollCallback(
			ScrollCallback callback, uint instanceKey)
		{
			if (handle != 0)
				return (Error)SetScrollCallback(handle, callback, instanceKey);
			return Error.NotOpen;
		}

		private Error SetTrackCallback(
			TrackCallback callback, uint instanceKey)
		{
			if (handle != 0)
				return (Error)SetTrackCallback(handle, callback, instanceKey);
			return Error.NotOpen;
		}

		/// <summary>
		/// Shared by all trackers; keys only grow and are never reused.
		/// </summary>
		private static uint key = 0;
		/// <summary>
		/// Maps callback keys to weak references to trackers, so the table keeps no tracker alive;
		/// entries are added on open and removed on close.
		/// </summary>
		private	static Hashtable instances = Hashtable.Synchronized(new Hashtable());
		/// <summary>
		/// This delegate is called by the tracker whenever the
		/// device as scrolled beyond the viewing radius.
		/// </summary>
		private static uint ScrollDelegate(ScrollCommand command, uint instanceKey)
		{
			Tracker instance = null;
			// An unknown key is ignored and still returns Success to the native caller.
			if (instances.ContainsKey(instanceKey)) {
				instance = (Tracker) ((WeakReference) instances[instanceKey])?.Target;
			}
			if (instance == null) {
				return (uint)Error.Success;
			}
			ScrollEventArgs args = new ScrollEventArgs();
			args.Direction = command.Direction;
			args.Zone = command.Zone;
			args.Yaw = command.Yaw;
			args.Pitch = command.Pitch;
			args.Roll = command.Roll;
			args.Target = command.Target;
			args.Ray = command.Ray;
			// Handlers run on the native polling thread, not the thread that made the Tracker.
			instance.OnScroll(args);
			return (uint)Error.Success;
		}

		private delegate uint TrackCallback(
			DeviceData data,
			uint instanceKey
			);

		/// <summary>
		/// This delegate is called by the tracker with the
		/// data of a device sample.
		/// </summary>
		private static uint TrackDelegate(DeviceData data, uint instanceKey)
		{
			Tracker instance = null;
			// Same lookup as the scroll path; an unknown key returns Success without raising
			// anything.
			if (instances.ContainsKey(instanceKey)) {
				instance = (Tracker) ((WeakReference) instances[instanceKey])?.Target;
			}
			if (instance == null) {
				return (uint)Error.Success;
			}
			TrackEventArgs args = new TrackEventArgs(); 
			args.deviceData = new DeviceData();
			args.deviceData.AccX = data.AccX;
			args.deviceData.AccY = data.AccY;
			args.deviceData.AccZ = data.AccZ;
			args.deviceData.AngX = data.AngX;
			args.deviceData.AngY = data.AngY;
			args.deviceData.AngZ = data.AngZ;
			args.deviceData.North = data.North;
			args.deviceData.Pitch = data.Pitch;
			args.deviceData.Roll = data.Roll;
			args.deviceData.Yaw = data.Yaw;
			// Handlers run on the native thread that sends the sample.
			instance.OnTrack(args);
			return (uint)Error.Success;
		}

		/// <summary>
		/// Cleanup an existing instance of a Tracker.
		/// </summary>
		~Tracker() {
			// The finalizer does the same as Dispose; Dispose never suppresses it, so both may
			// run.
			if (handle != 0) {
				CloseTracker(handle);
				handle = 0;
			}
			instances.Remove(instanceKey);
			if (createdDevice) {
				// Also runs on a second call, so an owned device may be disposed more than once.
				device.Dispose();
			}
		}
		/// <summary>
		/// Cleanup an existing instance of a Tracker.
		/// </summary>
		public void Dispose() {
			if (handle != 0) {
				CloseTracker(handle);
				handle = 0;
			}
			instances.Remove(instanceKey);
			if (createdDevice) {
				device.Dispose();
			}
		}
		/// <summary>
		/// Checks whether the object has been opened.
		/// </summary>
		public bool Opened {
			get {
				bool opened;
				lock(this) {
					opened = (0 != handle);
				}
				return opened;
			}
		}
		/// <summary>
		/// Starts or stops polling.  Polling is different
		/// than tracking in that the user's movement is
		/// not translated into a view center.  However,
		/// an acceleration zone is detected and an event
		/// is generated.  This mode can be used to navigate
		/// object selection without having the the view
		/// update or redraw.
		/// </summary>
		public Error EnablePolling(bool enable)
		{
			Error rc;
			// Locks on this object, so calls from several threads do not overlap on the native
			// handle.
			lock (this) {
				if (handle != 0)
					rc = (Error)EnablePolling(handle, enable ? 1 : 0);
				else
					rc = Error.NotOpen;
			}
			return rc;
		}
		/// <summary>
		/// Starts or stops scrolling.  When scrolling is enabled
		/// and the Device is moving outside of the view cone, a
		/// scroll event is generated on the thread used for polling.
		/// </summary>
		public Error EnableScrolling(bool enable)
		{
			Error rc;
			lock (this) {
				if (handle != 0)
					rc = (Error)EnableScrolling(handle, enable ? 1 : 0);
				else
					rc = Error.NotOpen;
			}
			return rc;
		}
		/// <summary>
		/// Starts or stops periodical capture of devices data.
		/// Devices data is simply captured as a sample into a queue.
		/// The sample recording is not dependent on polling.
		/// </summary>
		public Error EnableTracking(bool enable)
		{
			Error rc;
			lock (this) {
				if (handle != 0)
					rc = (Error)EnableTracking(handle, enable ? 1 : 0);
				else
					rc = Error.NotOpen;
			}
			return rc;
		}
		/// <summary>
		/// Starts or stops the keep alive thread.  If the
		/// keep alive thread is disabled, the tracker SDK
		/// may not know when the scroll command has been
		/// cleared by the application.  While the keep alive
		/// timer pops often, it is not especially processor
		/// intensive.  Only use as needed by the application.
		/// </summary>
		public Error EnableKeepAlive(bool enable)
		{
			Error rc;
			lock (this) {
				if (handle != 0)
					rc = (Error)EnableKeepAlive(handle, enable ? 1 : 0);
				else
					rc = Error.NotOpen;
			}
			return rc;
		}
		/// <summary>
		/// Reset the view center to align with the current direction
		/// and orientation of the device.  This normal places the
		/// view center in the center of the view cone.
		/// </summary>
		public Error ResetViewCenter()
		{
			Error rc;
			lock (this) {
				if (handle != 0)
					rc = (Error)ResetViewCenter(handle);
				else
					rc = Error.NotOpen;
			}
			return rc;
		}
		/// <summary>
		/// Returns the last error generated by a call to the
		/// static object methods.
		/// </summary>
		public static Error LastError
		{
			// Reads the device library's error, not a result from this object, and takes no lock.
			get { return (Error)GetLastError(); }
		}
		/// <summary>
		/// Returns (or sets) the polling period setting.  A sampling
		/// period factor.  This gets multiplied into base sample period.
		/// Best to keep this reasonable, because it affects user
		/// feedback with event generation.
		/// </summary>
		public uint PollingPeriod
		{
			get {
				uint speed;
				lock(this) {
					// Reads zero when not open; a native failure is not reported.
					speed = 0;
					if (handle != 0)
						GetPollingPeriod(handle, ref speed);
				}
				return speed;
			}
			set {
				lock(this) {
					// Ignored when not open; the native result is dropped.
					if (handle != 0)
						SetPollingPeriod(handle, value);
				}
			}
		}
		/// <summary>
		/// Returns (or sets) the view distance.  This is the
		/// radius of the view sphere.  This is used to determing
		/// when to scroll the view and how to position the pupil
		/// within the view cone space.
		/// </summary>
		public float ViewDistance
		{
			get {
				float distance;
				lock(this) {
					distance = 0;
					if (handle != 0)
						GetViewDistance(handle, ref distance);
				}
				return distance;
			}
			set {
				lock(this) {
					if (handle != 0)
						SetViewDistance(handle, value);
				}
			}
		}
		/// <summary>
		/// Returns (or sets) the speed zones.  This has 8 values,
		/// 0 means stationary and 7 means fastest.  The refresh
		/// rate determines the zone values.
		/// </summary>
		public float[] SpeedZones
		{
			get {
				float[] zones;
				int total;
				float[] array;
				int i;
				lock(this) {
					// Space for the most zones the setter allows; the count comes back in total.
					zones = new float[8];
					total = 0;
					if (handle != 0)
						GetSpeedZones(handle, zones, ref total);
					// Returns only the reported count, for example three zones give a length of
					// three; when not open the array is empty.
					array = new float[total];
					for (i = 0; i < total; i++) {
						array[i] = zones[i];
					}
				}
				return array;
			}
			set {
				lock(this) {
					// Longer arrays are ignored without error; a null value throws on Length.
					if (handle != 0 && value.Length <= 8)
						SetSpeedZones(handle, value, value.Length);
				}
			}
		}
		/// <summary>
		/// Returns (or sets) the zone angle.  This is the size
		/// of the pie wedge of the scroll zone.  The scroll zone
		/// is the range of pupil positions that will result in
		/// a scroll command.  So the total range of movement
		/// for the pupil is two times this number in the respective
		/// cone.
		/// </summary>
		public float ZoneAngle
		{
			get {
				float angle;
				lock(this) {
					// Zero when not open, same as the other getters.
					angle = 0;
					if (handle != 0)
						GetZoneAngle(handle, ref angle);
				}
				return angle;
			}
			set {
				lock(this) {
					// Silently does nothing when not open.
					if (handle != 0)
						SetZoneAngle(handle, value);
				}
			}
		}
		/// <summary>
		/// Construct an instance of a Tracker.
		/// </summary>
		public Tracker(Device device) : this(device, Flags.None)
		{}
		/// <summary>
		/// Construct an instance of a Tracker.
		/// </summary>
		public Tracker(Flags flags) : this(null, flags)
		{}
		/// <summary>
		/// Construct an instance of a Tracker.
		/// </summary>
		public Tracker() : this(null, Flags.None)
		{}
	}
}
