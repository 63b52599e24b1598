using System;
using System.Runtime.InteropServices;

namespace Fenrenex.SDK
{
	/// <summary>
	/// The head tracker device, opened and closed through the native device library.
	/// </summary>
	public class Device: IDisposable
	{
		[DllImport("EMADevice_DLL.dll")]
		static extern uint Open(Flags flags);
		[DllImport("EMADevice_DLL.dll")]
		static extern void Close(uint handle);

		/// <summary>
		/// Zero means not open.
		/// </summary>
		uint handle = 0;

		/// <summary>
		/// Opens the device with the given flags.
		/// </summary>
		public Device(Flags flags)
		{
			handle = Open(flags);
		}
		/// <summary>
		/// The native handle of the device.
		/// </summary>
		public uint Handle
		{
			get { return handle; }
		}
		/// <summary>
		/// Closes the device; a second call does nothing.
		/// </summary>
		public void Dispose()
		{
			if (handle != 0) {
				Close(handle);
				handle = 0;
			}
		}
	}
}
