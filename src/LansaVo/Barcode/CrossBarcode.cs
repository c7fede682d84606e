/*
 * Abstract base for a barcode scanner link: subclasses list device names, connect by name and
 * disconnect, and record state in IsConnected and ConnectedDeviceType. Scanned codes arrive
 * through Scan as ScanEventArgs holding the barcode string. The nested exceptions carry fixed
 * Bluetooth failure messages.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LansaVo
{
	public abstract class CrossBarcode
	{
		public class BluetoothAdapterNotEnabled : Exception
		{
			public BluetoothAdapterNotEnabled() : base("Bluetooth adapater not enabled.") { }
		}

		public class BluetoothAdapterNotFound : Exception
		{
			public BluetoothAdapterNotFound() : base("Bluetooth adapater not found.") { }
		}

		public class BluetoothDeviceConnectionFailed : Exception
		{
			public BluetoothDeviceConnectionFailed() : base("Bluetooth device connection failed.") { }
		}

		public class BluetoothDeviceNotFound : Exception
		{
			public BluetoothDeviceNotFound() : base("Bluetooth device not found.") { }
		}

		public class BluetoothDeviceSocketCreationFailed : Exception
		{
			public BluetoothDeviceSocketCreationFailed() : base("Bluetooth device socket creation failed.") { }
		}

		public enum DeviceType
		{
			Classic,
			LE,
			None,
		}

		public class ScanEventArgs
		{
			public string Barcode;
		}

		/// <summary>
		/// Protected setters mean only subclasses change the connection state.
		/// </summary>
		public bool IsConnected { get; protected set; }
		public CrossBarcode.DeviceType ConnectedDeviceType { get; protected set; }

		/// <summary>
		/// These are public delegate fields, not events, so outside code can invoke or overwrite
		/// them as well as subscribe.
		/// </summary>
		public EventHandler Connected;
		public EventHandler <ScanEventArgs> Scan;
		public EventHandler Disconnected;

		/// <summary>
		/// If several handlers are combined, the invoker gets only the last one's result.
		/// </summary>
		public Func<Exception, Task<bool>> Error;

		protected CancellationTokenSource _loopCancellationTokenSource;

		public abstract List<string> GetDeviceNames();
		public abstract Task Connect(string deviceName);		
		// the iOS branch connects without naming a device; an implementation that can do so overrides it
		public virtual Task Connect() => Task.CompletedTask;
		public abstract void Disconnect();
	 }
}
