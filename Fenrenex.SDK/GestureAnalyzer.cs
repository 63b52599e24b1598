/*
 * Wraps a native gesture-analyzer library. The constructor opens a native analyzer on a device
 * handle and registers two static callbacks with it. Each callback turns native data into a
 * managed Gesture or Track event. The callbacks find their analyzer through the static instances
 * table, using a key passed to native code at registration, so events for a disposed or collected
 * analyzer are skipped. Every public operation checks the native handle under a lock and returns
 * Error.NoInterface when it is zero, and cleanup closes the handle, drops both keys and disposes
 * only a device the analyzer created.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Fenrenex.SDK
{
	public class GestureAnalyzer : IDisposable
    {
		#region structures
        /// <summary>
        /// Sequential layout with Pack 8 lays the fields out in declaration order for the record
        /// the native side passes to the gesture callback; the defaults are None and Medium.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
		private class GestureCommand
		{		
			public GestureType Gesture = GestureType.None;
			public GestureDegree Degree = GestureDegree.Medium;
		}
		#endregion

		#region delegates
	
		/// <summary>
		/// Signatures the native library calls back through; instanceKey is the value given at
		/// registration and selects the analyzer, and the returned value goes back to native code
		/// as an Error code.
		/// </summary>
		private delegate UInt32 GestureDelegate(GestureCommand	command, UInt32	instanceKey);
		private delegate UInt32 TrackDelegate(DeviceData data, UInt32 instanceKey);

		// Managed handlers for callbacks
		public delegate void GestureEventHandler(object sender, GestureEventArgs e);
		public delegate void TrackEventHandler(object sender, TrackEventArgs e);
		#endregion

		#region class variables
		/// <summary>
		/// Last key handed out; each opened analyzer takes two consecutive values, so the first
		/// gets 1 and 2 and the second 3 and 4.
		/// </summary>
		static UInt32 key = 0;
		/// <summary>
		/// Maps each callback key to a weak reference to its analyzer, so the static callbacks find
		/// it without keeping it alive; both keys are removed when the analyzer is closed.
		/// </summary>
		static Hashtable instances = Hashtable.Synchronized(new Hashtable());
		#endregion
				
		#region DLL imports
		/// <summary>
		/// Each native call returns a status that the wrappers cast to Error, and each takes the
		/// handle returned by OpenGestureAnalyzer.
		/// </summary>
		[DllImport("EMAGestureAnalyzer_DLL.dll")]
		static extern UInt32 CloseGestureAnalyzer(UInt32 handle);
					
		[DllImport("EMAGestureAnalyzer_DLL.dll")]
		static extern UInt32 OpenGestureAnalyzer(UInt32	handle);

		[DllImport("EMAGestureAnalyzer_DLL.dll")]
		static extern UInt32 EnableGestureAnalyzer(UInt32 handle, int enable);
        			
		[DllImport("EMAGestureAnalyzer_DLL.dll")]
		static extern UInt32 EnableKeepAliveToTracker(UInt32 handle, int enable);

		[DllImport("EMAGestureAnalyzer_DLL.dll")]
		static extern UInt32 EnableTracker(UInt32 handle, int enable);
					
		// callback functions                                             

		[DllImport("EMAGestureAnalyzer_DLL.dll")]
		static extern UInt32 SetGestureCallback(UInt32 handle, GestureDelegate callback, UInt32 param);

		[DllImport("EMAGestureAnalyzer_DLL.dll")]
		static extern UInt32 SetTrackerCallback(UInt32 handle, TrackDelegate callback, UInt32 param);

		[DllImport("EMAGestureAnalyzer_DLL.dll")]
		static extern UInt32 GetGestureThresholds(UInt32 handle, GestureDirection	gestureDirection, GestureThresholds thresholds);

		[DllImport("EMAGestureAnalyzer_DLL.dll")]
        static extern UInt32 SetGestureThresholds(UInt32 handle, GestureDirection gestureDirection, GestureThresholds thresholds);
       										
		/// <summary>
		/// Imported from the device library rather than the analyzer library, and read through the
		/// static LastError property.
		/// </summary>
		[DllImport("EMADevice_DLL.dll")]
		static extern UInt32 GetGestureAnalyzerLastError();	
		#endregion

		#region Gesture	
		//can connect event to listen to this
		//Fires when the user does something with the HMD
		public  event GestureEventHandler	Gesture;
        /// <summary>
        /// Held in an instance field so the delegate handed to native code stays referenced while
        /// the analyzer is alive.
        /// </summary>
        private GestureDelegate				gestureCallback = new GestureDelegate (GestureCallback);

		protected virtual void OnGesture(GestureEventArgs e)
		{		
			// Invokes the delegates. 
			if (Gesture != null)
			{
				Gesture(this, e);
			}
		}
		
		/// <summary>
		/// Returns NoInterface without calling native code when no analyzer is open; otherwise it
		/// casts the native status to Error.
		/// </summary>
		Error SetGestureCallback(GestureDelegate callback, UInt32 instanceKey)
		{
			Error	err;
            
			if (handle == 0)
			{
				err = Error.NoInterface;				
			}
			else
			{				
				err = (Error) SetGestureCallback(handle, callback, instanceKey);				
			}

			return err;
		}

		/// <summary>
		/// Called by native code with the gesture key; if the key is unknown or its analyzer has
		/// been collected, no event is raised but Ok is still returned.
		/// </summary>
		static UInt32 GestureCallback(GestureCommand	command, uint	instanceKey)
		{
			GestureAnalyzer gestureAnalyzer = null;
			if (instances.ContainsKey(instanceKey))
                gestureAnalyzer = (GestureAnalyzer)((WeakReference)instances[instanceKey])?.Target;

			if (gestureAnalyzer == null)
			{
				return (uint)Error.Ok;
			}

			// Copies both fields out of the native record into new event args before raising the
			// event.
			GestureEventArgs	e = new GestureEventArgs();
			e.Gesture = command.Gesture;
			e.Degree = command.Degree;
			gestureAnalyzer.OnGesture(e);
			return (uint)Error.Ok;
		}
		#endregion
		#region Tracking
		//can connect event to listen to this
		//Fires when the user does something with the HMD
        public event TrackEventHandler Track;
        private TrackDelegate trackCallback = new TrackDelegate(TrackCallback);

        protected virtual void OnTrack(TrackEventArgs e)
        {
            // Invokes the delegates. 
            if (Track != null)
            {
                Track(this, e);
            }
        }

		Error SetTrackerCallback(TrackDelegate callback, UInt32 instanceKey)
		{
			Error	err;
            
			if (handle == 0)
			{
				err = Error.NoInterface;				
			}
			else
			{				
				err = (Error) SetTrackerCallback(handle, callback, instanceKey);				
			}

			return err;
		}
        
        /// <summary>
        /// Same lookup as GestureCallback, reached through the key stored in trackKey.
        /// </summary>
        static UInt32 TrackCallback(DeviceData data, uint instanceKey)
        {
			GestureAnalyzer gestureAnalyzer = null;
			if (instances.ContainsKey(instanceKey))
                gestureAnalyzer = (GestureAnalyzer)((WeakReference)instances[instanceKey])?.Target;

			if (gestureAnalyzer == null)
			{
				return (uint)Error.Ok;
			}
			// Builds a new DeviceData and copies the ten fields listed here, so handlers receive
			// their own instance rather than the one passed to the callback.
			TrackEventArgs	e = new TrackEventArgs();
			e.deviceData = new DeviceData();

			e.deviceData.AccX = data.AccX;
			e.deviceData.AccY = data.AccY;
			e.deviceData.AccZ = data.AccZ;
			e.deviceData.AngX = data.AngX;
			e.deviceData.AngY = data.AngY;
			e.deviceData.AngZ = data.AngZ;
			e.deviceData.North = data.North;
			e.deviceData.Pitch = data.Pitch;
			e.deviceData.Roll = data.Roll;
			e.deviceData.Yaw = data.Yaw;
			
			gestureAnalyzer.OnTrack(e);
			return (uint)Error.Ok;
        }
		#endregion

        #region object creation/destruction
        /// <summary>
        /// Zero means not open; Opened, every wrapper method and both cleanup paths test this
        /// value.
        /// </summary>
        UInt32	    handle = 0;		
        Device		device = null;
		/// <summary>
		/// True only when the constructor made the Device itself, and only then do Dispose and the
		/// finalizer dispose it; a caller-supplied device is left to its owner.
		/// </summary>
		bool		createdDevice = false;
		/// <summary>
		/// The two instances keys this analyzer registered, which cleanup removes again.
		/// </summary>
		UInt32		gestureKey = 0, trackKey = 0;

        public GestureAnalyzer(): this(null, 0)
		{}
		
		public GestureAnalyzer(Device device): this(device, 0)
		{}
		
		public GestureAnalyzer(Flags flags): this(null, flags)
		{}
	
		/// <summary>
		/// The Device overload passes flags 0, while the default and Flags overloads pass a null
		/// device, so a new Device is built from the flags.
		/// </summary>
		GestureAnalyzer(Device	device, Flags flags)
		{
			Error	err;
			lock (this)
			{
				if (0 != handle)
				{
					CloseGestureAnalyzer(handle);
					handle = 0;					
				}
				
                if(null == device)
				{
					this.device = new Device(flags);
					if (null != this.device)
						createdDevice = true;
				}
				else
				{
					this.device = device;
				}

				if (null != this.device)
				{
					// Opens the native analyzer on the device's own handle; a zero result leaves
					// Opened false and skips callback registration.
					this.handle = OpenGestureAnalyzer(this.device.Handle);
                }

				if (Opened)
				{
					// The key goes into instances before the native callback is set, so a callback
					// arriving straight away can already find this analyzer.
					key++;
					gestureKey = key;
					instances.Add(key, new WeakReference(this));
                    err = SetGestureCallback(gestureCallback, key);
                   
					// A failed registration closes the native analyzer and zeros handle, so Opened
					// reports false to the caller.
					if (err != Error.Ok)
					{
						CloseGestureAnalyzer(handle);
						handle = 0;
					}
					key++;
					trackKey = key;
					instances.Add(key, new WeakReference(this));
					err = SetTrackerCallback(trackCallback, key);
                    
					if (err != Error.Ok)
					{
						CloseGestureAnalyzer(handle);
						handle = 0;
					}
				}
			}
		}
		
		/// <summary>
		/// Same cleanup as Dispose, run without the lock.
		/// </summary>
		~GestureAnalyzer()
		{
			if (0 != handle)
			{
				CloseGestureAnalyzer(handle);
				handle = 0;
			}
			instances.Remove(gestureKey);
			instances.Remove(trackKey);
			if (createdDevice)
			{
				device.Dispose();
			}
		}
		
		public void Dispose()
		{
			lock (this)
			{
				if (0 != handle)
				{
					CloseGestureAnalyzer(handle);
					handle = 0;					
				}
				// With the keys removed, any later callback carrying them finds no analyzer and
				// returns Ok without raising an event.
				instances.Remove(gestureKey);
				instances.Remove(trackKey);
				if (createdDevice)
				{
					device.Dispose();
				}
			}
		}
		#endregion
		public UInt32 Handle
        {
            get
            {
                return handle;
            }
        }
       
        
		public Device Device { get { return device; } }
        
		/// <summary>
		/// True from a successful open until Dispose, the finalizer or a failed callback
		/// registration zeros the handle.
		/// </summary>
		public bool	Opened {get { return (0!= handle); }}
		
		public Error EnableGestureAnalyzer(bool enable)
		{
			Error	err;
			lock (this)
			{
				if (handle != 0)
				{
					// The native call takes an int flag: 1 enables and 0 disables.
					err = (Error) EnableGestureAnalyzer(handle, enable? 1 :0);
				}
				else
				{
					err = Error.NoInterface;
				}
			}
			return err;
		}
		
		
		public Error EnableKeepAlive(bool enable)
		{
			Error	err;
			lock (this)
			{
				if (handle != 0)
				{
					err = (Error) EnableKeepAliveToTracker(handle, enable? 1 :0);
				}
				else
				{
					err = Error.NoInterface;
				}
			}
			return err;
		}

        

		public Error EnableTracking(bool enable)
		{
			Error	err;
			lock(this)
			{
				if (handle != 0)
				{
					err = (Error) EnableTracker(handle, enable? 1 :0);
				}
				else
				{
					err = Error.NoInterface;
				}
			}
			return err;
		}
		
		/// <summary>
		/// Static, so it is not tied to any analyzer and needs no open handle.
		/// </summary>
		public static Error LastError { get { return (Error)GetGestureAnalyzerLastError(); } }
		
		public Error GetGestureThresholds(GestureDirection	gestureDirection, GestureThresholds thresholds)
		{
			Error err;
			lock(this)
			{
				if (handle != 0)
				{
					// The thresholds object is passed with the sequential layout declared on
					// GestureThresholds.
					err = (Error)GetGestureThresholds(handle, gestureDirection, thresholds);
				}
				else
				{
					err = Error.NoInterface;
				}
			}
			return err;
		}
		
		public Error SetGestureThresholds(GestureDirection gestureDirection,GestureThresholds thresholds)
		{
			Error	err;
			lock(this)
			{
				if (handle != 0)
				{
					err = (Error)SetGestureThresholds(handle, gestureDirection, thresholds);
				}
				else
				{
					err = Error.NoInterface;
				}
			}
			return err;
		}
	}
}
