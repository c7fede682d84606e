// Stand-in for Plugin.BLE: the LE adapter over the Android stand-in's paired LE scanner, whose Nordic UART RX characteristic reports the host's scans.
using System.Text;
using Android.Bluetooth;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions.EventArgs
{
	public class CharacteristicUpdatedEventArgs : System.EventArgs
	{
		public CharacteristicUpdatedEventArgs(ICharacteristic characteristic)
		{
			Characteristic = characteristic;
		}

		public ICharacteristic Characteristic { get; }
	}
}

namespace Plugin.BLE.Abstractions.Contracts
{
	public interface IBluetoothLE
	{
		IAdapter Adapter { get; }
	}

	public interface IAdapter
	{
		IReadOnlyList<IDevice> ConnectedDevices { get; }

		event EventHandler DeviceConnectionLost;

		IReadOnlyList<IDevice> GetSystemConnectedOrPairedDevices();

		Task ConnectToDeviceAsync(IDevice device);

		Task DisconnectDeviceAsync(IDevice device);
	}

	public interface IDevice
	{
		string Name { get; }

		Task<IService> GetServiceAsync(Guid id);
	}

	public interface IService
	{
		Task<ICharacteristic> GetCharacteristicAsync(Guid id);
	}

	public interface ICharacteristic
	{
		byte[] Value { get; }

		event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

		Task StartUpdatesAsync();
	}
}

namespace Plugin.BLE
{
	public static class CrossBluetoothLE
	{
		static readonly Lazy<IBluetoothLE> _current = new Lazy<IBluetoothLE>(() => new LeRadio());

		public static IBluetoothLE Current => _current.Value;
	}

	sealed class LeRadio : IBluetoothLE
	{
		public IAdapter Adapter { get; } = new LeAdapter();
	}

	sealed class LeAdapter : IAdapter
	{
		readonly Dictionary<string, LeDevice> _paired = new Dictionary<string, LeDevice>();
		readonly List<IDevice> _connected = new List<IDevice>();

		public LeAdapter()
		{
			BluetoothAdapter.StandIn.LeScan = barcode => Connected().OfType<LeDevice>().Count(d => d.Rx.Receive(barcode)) > 0;
			BluetoothAdapter.StandIn.RadioOff = () =>
			{
				foreach (var device in Connected())
				{
					DisconnectDeviceAsync(device);
					DeviceConnectionLost?.Invoke(this, EventArgs.Empty);
				}
			};
		}

		List<IDevice> Connected()
		{
			lock (_connected) return _connected.ToList();
		}

		public IReadOnlyList<IDevice> ConnectedDevices => Connected();

		public event EventHandler DeviceConnectionLost;

		public IReadOnlyList<IDevice> GetSystemConnectedOrPairedDevices()
		{
			var bonded = BluetoothAdapter.DefaultAdapter?.BondedDevices ?? new List<BluetoothDevice>();
			lock (_paired)
			{
				return bonded.Where(d => d.Type == BluetoothDeviceType.Le).Select(d => _paired.TryGetValue(d.Name, out var le) ? le : _paired[d.Name] = new LeDevice(d.Name)).ToList<IDevice>();
			}
		}

		public Task ConnectToDeviceAsync(IDevice device)
		{
			if (BluetoothAdapter.DefaultAdapter?.IsEnabled != true)
			{
				return Task.FromException(new InvalidOperationException($"Could not connect to {device.Name}: Bluetooth is off."));
			}
			lock (_connected)
			{
				if (!_connected.Contains(device))
				{
					_connected.Add(device);
				}
			}
			return Task.CompletedTask;
		}

		public Task DisconnectDeviceAsync(IDevice device)
		{
			lock (_connected) _connected.Remove(device);
			((LeDevice)device).Rx.Updating = false;
			return Task.CompletedTask;
		}
	}

	/// <summary>A GR scanner: Nordic UART service, whose RX characteristic notifies each scan.</summary>
	sealed class LeDevice : IDevice, IService
	{
		static readonly Guid UartService = Guid.Parse("6e400001-b5a3-f393-e0a9-e50e24dcca9e");
		static readonly Guid UartRx = Guid.Parse("6e400003-b5a3-f393-e0a9-e50e24dcca9e");

		internal readonly LeCharacteristic Rx = new LeCharacteristic();

		public LeDevice(string name)
		{
			Name = name;
		}

		public string Name { get; }

		public Task<IService> GetServiceAsync(Guid id) => Task.FromResult<IService>(id == UartService ? this : null);

		public Task<ICharacteristic> GetCharacteristicAsync(Guid id) => Task.FromResult<ICharacteristic>(id == UartRx ? Rx : null);
	}

	sealed class LeCharacteristic : ICharacteristic
	{
		internal bool Updating;

		public byte[] Value { get; private set; }

		public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

		/// <summary>
		/// This stub only sets the flag that Receive checks, whereas the real call enables
		/// notifications on the peripheral's characteristic.
		/// </summary>
		public Task StartUpdatesAsync()
		{
			Updating = true;
			return Task.CompletedTask;
		}

		internal bool Receive(string barcode)
		{
			if (!Updating)
			{
				return false;
			}
			Value = Encoding.UTF8.GetBytes(barcode);
			ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs(this));
			return true;
		}
	}
}
