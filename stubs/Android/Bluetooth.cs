// Stand-in for Android.Bluetooth (Mono.Android): the phone's adapter with one paired classic scanner and one paired LE scanner, fed by the host.
using System.Text;

namespace Android.Bluetooth
{
	public enum BluetoothDeviceType
	{
		Classic = 1,
		Le = 2,
	}

	public class BluetoothAdapter
	{
		static readonly BluetoothAdapter _adapter = new BluetoothAdapter();

		public static BluetoothAdapter DefaultAdapter => StandIn.AdapterMissing ? null : _adapter;

		public bool IsEnabled => !StandIn.AdapterDisabled;

		public ICollection<BluetoothDevice> BondedDevices => IsEnabled ? StandIn.Devices : new List<BluetoothDevice>();

		internal static bool IsOn => DefaultAdapter?.IsEnabled == true;

		/// <summary>The host's side of the radio: the two paired scanners, what they scan, and the failures to simulate.</summary>
		public static class StandIn
		{
			public const string ClassicScannerName = "Classic Scanner";
			public const string LeScannerName = "LE Scanner";

			static bool _missing, _disabled;

			internal static readonly List<BluetoothDevice> Devices = new List<BluetoothDevice>
			{
				new BluetoothDevice(ClassicScannerName, BluetoothDeviceType.Classic),
				new BluetoothDevice(LeScannerName, BluetoothDeviceType.Le),
			};

			internal static BluetoothSocket Socket;

			/// <summary>Plugin.BLE's LE scanner: takes a scan, tells whether it was connected.</summary>
			internal static Func<string, bool> LeScan;

			/// <summary>Plugin.BLE's adapter: the radio went off.</summary>
			internal static Action RadioOff;

			/// <summary>The phone has no Bluetooth adapter (DefaultAdapter is null).</summary>
			public static bool AdapterMissing { get => _missing; set { _missing = value; Changed(); } }

			/// <summary>Bluetooth is switched off.</summary>
			public static bool AdapterDisabled { get => _disabled; set { _disabled = value; Changed(); } }

			/// <summary>The classic scanner does not answer: the socket's connect fails.</summary>
			public static bool ConnectFails { get; set; }

			/// <summary>The scanner the app is connected to reads a barcode: "barcode\r\n" on the classic socket, or a characteristic update from the LE scanner. False if no scanner is connected.</summary>
			public static bool Scan(string barcode)
			{
				var socket = Socket;
				if (socket != null && socket.IsConnected)
				{
					socket.Stream.Feed(Encoding.ASCII.GetBytes(barcode + "\r\n"));
					return true;
				}
				return LeScan?.Invoke(barcode) == true;
			}

			static void Changed()
			{
				if (!IsOn)
				{
					RadioOff?.Invoke();
				}
			}
		}
	}

	public class BluetoothDevice
	{
		internal BluetoothDevice(string name, BluetoothDeviceType type)
		{
			Name = name;
			Type = type;
		}

		public string Name { get; }

		public BluetoothDeviceType Type { get; }

		public BluetoothSocket CreateInsecureRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this, uuid);

		public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this, uuid);
	}

	public class BluetoothSocket : IDisposable
	{
		static readonly Guid SerialPortService = Guid.Parse("00001101-0000-1000-8000-00805f9b34fb");

		readonly BluetoothDevice _device;
		readonly Java.Util.UUID _uuid;
		bool _connected;

		internal readonly SocketStream Stream;

		internal BluetoothSocket(BluetoothDevice device, Java.Util.UUID uuid)
		{
			_device = device;
			_uuid = uuid;
			Stream = new SocketStream(this);
		}

		public bool IsConnected => _connected && BluetoothAdapter.IsOn;

		public Stream InputStream => Stream;

		public Stream OutputStream => Stream;

		public Task ConnectAsync()
		{
			if (!BluetoothAdapter.IsOn || BluetoothAdapter.StandIn.ConnectFails || _device.Type != BluetoothDeviceType.Classic || _uuid.Guid != SerialPortService)
			{
				return Task.FromException(new Java.IO.IOException("read failed, socket might closed or timeout"));
			}
			_connected = true;
			BluetoothAdapter.StandIn.Socket = this;
			return Task.CompletedTask;
		}

		public void Close()
		{
			_connected = false;
			Interlocked.CompareExchange(ref BluetoothAdapter.StandIn.Socket, null, this);
		}

		public void Dispose() => Close();
	}

	/// <summary>Both directions of the RFCOMM link: reads what the scanner sent, writes go to the scanner while the link is up.</summary>
	sealed class SocketStream : Stream
	{
		readonly BluetoothSocket _socket;
		readonly Queue<byte> _bytes = new Queue<byte>();

		internal SocketStream(BluetoothSocket socket)
		{
			_socket = socket;
		}

		internal int Available
		{
			get { lock (_bytes) return _bytes.Count; }
		}

		internal void Feed(byte[] data)
		{
			lock (_bytes)
			{
				foreach (var b in data)
				{
					_bytes.Enqueue(b);
				}
				Monitor.PulseAll(_bytes);
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			lock (_bytes)
			{
				while (_bytes.Count == 0 && _socket.IsConnected)
				{
					Monitor.Wait(_bytes, 100);
				}
				int n = 0;
				while (n < count && _bytes.Count > 0)
				{
					buffer[offset + n++] = _bytes.Dequeue();
				}
				return n;
			}
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (!_socket.IsConnected)
			{
				throw new Java.IO.IOException("Broken pipe");
			}
		}

		public override bool CanRead => true;
		public override bool CanSeek => false;
		public override bool CanWrite => true;
		public override long Length => throw new NotSupportedException();
		public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
		public override void Flush() { }
		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
		public override void SetLength(long value) => throw new NotSupportedException();
	}
}
