/*
 * Connects the app to a paired Bluetooth barcode scanner and turns what it sends into Scan events
 * raised on the main thread. Connect finds the scanner among bonded devices by name and branches
 * on its type. Low-energy scanners go through BLEConnect, which subscribes to characteristic
 * notifications handled by handleScannerInputReceived. Classic scanners get an RFCOMM socket that
 * StartLoop reads on a background task. Connect sets IsConnected and ConnectedDeviceType,
 * Disconnect clears them, and Disconnect uses the type to choose how to tear down.
 */
using System;
using Android.Bluetooth;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using System.Linq;
using Android.App;
using System.Text.RegularExpressions;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using System.Collections.Generic;
using Microsoft.Maui.Controls;

namespace LansaVo.Droid
{
    /// <summary>
    /// Android implementation of Bluetooth Barcode Scanner Connectivity.
    /// </summary>
    public class CrossBarcodeImpl : CrossBarcode
    {
        /// <summary>
        /// Only bonded devices are listed, so a scanner must already be paired in the system
        /// settings to appear. Throws when there is no adapter or it is switched off.
        /// </summary>
        public override List<string> GetDeviceNames()
        {
            BluetoothAdapter bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
            if (bluetoothAdapter == null)
            {
                throw new BluetoothAdapterNotFound();
            }

            if (!bluetoothAdapter.IsEnabled)
            {
                throw new BluetoothAdapterNotEnabled();
            }
                
            return bluetoothAdapter.BondedDevices.Select(device => device.Name).ToList();
        }

        /// <summary>
        /// Looks the device up by name again, in the BLE plugin's own list of system-connected or
        /// paired devices, because the BluetoothDevice found by Connect is not an IDevice. The
        /// first name match wins.
        /// </summary>
        public async Task BLEConnect(string deviceName)
        {
            var ble = CrossBluetoothLE.Current;
            var adapter = ble.Adapter;
            var connectedDevices = adapter.GetSystemConnectedOrPairedDevices();
            IDevice device = connectedDevices.FirstOrDefault((d) => d.Name == deviceName);
            if (device == null)
            {
                throw new BluetoothDeviceNotFound();
            }

            // Connect to your Device and wait.
            await adapter.ConnectToDeviceAsync(device);

            //GR Scanners use Nordic TX/RX Bluetooth Service
            Guid BleTxServiceId = Guid.Parse("6e400001-b5a3-f393-e0a9-e50e24dcca9e");
            Guid BleRxCharacteristicId = Guid.Parse("6e400003-b5a3-f393-e0a9-e50e24dcca9e");

            var service = await device.GetServiceAsync(BleTxServiceId);
            var barcodeCharacteristic = await service.GetCharacteristicAsync(BleRxCharacteristicId);
            // Removing the handler before adding it leaves a single subscription of this handler
            // when the same characteristic is connected more than once.
            barcodeCharacteristic.ValueUpdated -= handleScannerInputReceived;
            barcodeCharacteristic.ValueUpdated += handleScannerInputReceived;
            await barcodeCharacteristic.StartUpdatesAsync();
            // Same pattern for a lost connection, which runs Disconnect so the state is reset and
            // Disconnected is raised.
            adapter.DeviceConnectionLost -= handleDeviceDisconnected;
            adapter.DeviceConnectionLost += handleDeviceDisconnected;

            // No read loop or cancellation source is created for LE. Scans arrive only through the
            // ValueUpdated handler.
            IsConnected = true;
            ConnectedDeviceType = DeviceType.LE;
            Device.BeginInvokeOnMainThread(() => Connected?.Invoke(this, new EventArgs()));
        }

        public override async Task Connect(string deviceName)
        {
            // A second call while connected returns at once, without checking whether deviceName
            // matches the device already connected.
            if (IsConnected)
            {
                return; //already connected.
            }

            try
            {
                BluetoothAdapter bluetoothAdapter = BluetoothAdapter.DefaultAdapter;
                if (bluetoothAdapter == null)
                {
					throw new BluetoothAdapterNotFound();
                }

                if (!bluetoothAdapter.IsEnabled)
                {
					throw new BluetoothAdapterNotEnabled();
                }

				BluetoothDevice selectedDevice =  bluetoothAdapter.BondedDevices.FirstOrDefault((device) => device.Name == deviceName);

				if (selectedDevice == null)
				{
					throw new BluetoothDeviceNotFound();
				}

                // Only devices reported as Le take the BLE path. Classic, Dual and Unknown types
                // fall through to the RFCOMM socket below.
                if (selectedDevice.Type.Equals(BluetoothDeviceType.Le))
                {
                    await BLEConnect(deviceName);
                    return;
                }

                // 00001101-0000-1000-8000-00805f9b34fb is the well-known SPP UID.
                Java.Util.UUID uuid = Java.Util.UUID.FromString("00001101-0000-1000-8000-00805f9b34fb");

                // From API level 10 the insecure variant is used, which does not require an
                // authenticated link. Earlier levels only offer the secure call.
                BluetoothSocket socket = 
                    (int)Android.OS.Build.VERSION.SdkInt >= 10 
                        ? selectedDevice.CreateInsecureRfcommSocketToServiceRecord(uuid) 
                        : selectedDevice.CreateRfcommSocketToServiceRecord(uuid);

                if (socket == null)
                {
					throw new BluetoothDeviceSocketCreationFailed();
				}

                try
                {
                    // If connecting throws, the socket is closed before the exception is rethrown,
                    // so no half-open socket is left behind.
                    await socket.ConnectAsync();
                }
                catch
                {
                    socket.Close();
                    throw;
                }

                if (!socket.IsConnected)
                {
                    socket.Close();
					throw new BluetoothDeviceConnectionFailed();
                }

                // Connected is raised before the read loop is started, so its handlers may run
                // while the loop is still being scheduled.
                IsConnected = true;
                ConnectedDeviceType = DeviceType.Classic;
                Device.BeginInvokeOnMainThread(() => Connected?.Invoke(this, new EventArgs()));

                // Each classic connection gets a fresh source. It must be assigned before
                // StartLoop, which copies the field.
                _loopCancellationTokenSource = new CancellationTokenSource();

                StartLoop(socket);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        public override void Disconnect()
        {
            if (!IsConnected || ConnectedDeviceType.Equals(DeviceType.None))
            {
                return; // Not connected, or we don't know what kind of device it is so we can't disconnect.
            }

            // For classic devices, cancelling is enough: the read loop sees the request, leaves
            // its while loop and closes the socket itself.
            if (ConnectedDeviceType.Equals(DeviceType.Classic) && _loopCancellationTokenSource != null)
            {
                _loopCancellationTokenSource.Cancel();
            }
            else if (ConnectedDeviceType.Equals(DeviceType.LE))
            {
                // Every device the BLE adapter reports as connected is disconnected, not only the
                // one opened by BLEConnect. The returned tasks are not awaited, so Disconnect
                // returns before they finish.
                var ble = CrossBluetoothLE.Current;
                var adapter = ble.Adapter;
                foreach (IDevice device in adapter.ConnectedDevices)
                {
                    if (device != null)
                    {
                        //found a connected device. Disconnect
                        adapter.DisconnectDeviceAsync(device);
                    }
                }

            }

            // This also runs when Disconnect is called from inside the read loop, so that call
            // both cancels the loop and raises Disconnected.
            IsConnected = false;
            ConnectedDeviceType = DeviceType.None;
            Device.BeginInvokeOnMainThread(() => Disconnected?.Invoke(this, new EventArgs()));
        }

        /// <summary>
        /// Reads the classic socket on a long-running task until its token is cancelled or the link
        /// drops, and assembles barcodes that end in CR LF.
        /// </summary>
        void StartLoop(BluetoothSocket socket)
        {
            // The local copy keeps this loop tied to its own source, even after the field is
            // replaced by a newer connection or cleared.
            var loopCancellationTokenSource = _loopCancellationTokenSource;
            System.Threading.Tasks.Task.Factory.StartNew(async () =>
            {
                using (socket)
                {
                    Java.IO.InputStreamReader inputStream = new Java.IO.InputStreamReader(socket.InputStream);
                    Java.IO.BufferedReader readerBuffer = new Java.IO.BufferedReader(inputStream);
                    string barcodeString = "";
                    bool gotR = false;
                    bool gotN = false;
                    while (!loopCancellationTokenSource.IsCancellationRequested)
                    {
                        // The socket is polled every 250 ms rather than blocked on.
                        await System.Threading.Tasks.Task.Delay(250);
                        try
                        {
                            // Writing one ASCII "0" byte on each pass serves as a liveness probe.
                            // A failed write means the link is gone, so the loop disconnects and
                            // exits.
                            socket.OutputStream.Write(Encoding.ASCII.GetBytes("0"), 0, 1);
                        }
                        catch (Exception)
                        {
                            Disconnect();
                            break;
                        }

                        // Reads only when characters are already buffered; otherwise the loop goes
                        // back to the delay.
                        if (readerBuffer.Ready())
                        {
                            // This limits the barcode length to 64
                            char[] charArray = new char[64];

                            // The array is new on each read, so every slot the read does not fill
                            // stays zero, and the zero check below marks the end of the received
                            // data.
                            await readerBuffer.ReadAsync(charArray);

                            // Worked example: a read of "123\r\n45" raises Scan with "123", then
                            // appends 4 and 5 and stops at the first zero slot. "45" carries over
                            // in barcodeString and is completed by the next read. A "\n" without a
                            // preceding "\r" raises nothing and is dropped.
                            foreach (char nextChar in charArray)
                            {
                                if (nextChar == 0)
                                {
                                    break;
                                }
                                else if (nextChar == '\r')
                                {
                                    gotR = true;
                                    continue;
                                }                          
                                else if (nextChar == '\n')
                                {
                                    gotN = true;
                                    // each barcode ends at its line break, also when the next one came in the same read
                                    if (gotR && gotN)
                                    {
                                        // A local copy is captured because barcodeString is reset
                                        // before the main-thread callback runs.
                                        string localBarcodeString = barcodeString;
                                        Device.BeginInvokeOnMainThread(() => Scan?.Invoke(this, new ScanEventArgs { Barcode = localBarcodeString }));
                                        gotR = false;
                                        gotN = false;
                                        barcodeString = "";
                                    }
                                    continue;
                                }
                                barcodeString += nextChar;
                            }
                            if(!socket.IsConnected)
                            {
                                //Barcode scanner is no longer connected
                                //Trigger disconnect on this object to ensure Disconnected event gets fired
                                Disconnect();
                                break;
                            }                            
                        }
                    }
                    socket.Close();
                    // Clears the field only if it still holds this loop's source, so an old loop
                    // finishing never wipes a newer connection's source.
                    Interlocked.CompareExchange(ref _loopCancellationTokenSource, null, loopCancellationTokenSource);
                }
            }, loopCancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        private void handleDeviceDisconnected(object o, EventArgs args)
        {
            Disconnect();
        }
        /// <summary>
        /// GetMyMemoryState fills the process info for this app. Importance Foreground or Visible
        /// counts as in the foreground.
        /// </summary>
        public bool isAppInForeground()
        {
            var state = new ActivityManager.RunningAppProcessInfo();
            ActivityManager.GetMyMemoryState(state);
            return state.Importance == Importance.Foreground || state.Importance == Importance.Visible;
        }
        private void handleScannerInputReceived(object o, CharacteristicUpdatedEventArgs args)
        {
            // Scans that arrive while the app is in the background are dropped, not queued.
            if(!isAppInForeground())
            {
                return;
            }

            var scanData = Encoding.UTF8.GetString(args.Characteristic.Value, 0, args.Characteristic.Value.Length);
            // Every non-digit is stripped, so "AB12-34\r\n" becomes "1234", and line terminators
            // need no separate handling.
            scanData = Regex.Replace(scanData, "[^0-9]", "");
            Device.BeginInvokeOnMainThread(() => Scan?.Invoke(this, new ScanEventArgs { Barcode = scanData }));
        }
    }
}
