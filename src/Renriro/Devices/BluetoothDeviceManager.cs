using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.Exceptions;
using Plugin.BLE.Abstractions.EventArgs;

namespace Renriro.Devices
{
    public static class BluetoothDeviceManager
    {
        public static int reconectCount = 0;
        #region Events 

        public static event EventHandler<BluetoothDeviceDiscoveredArgs> DeviceDiscovered;
        public static event EventHandler<BluetoothServiceStatusChangedArgs> ServiceStateChanged;
        public static event EventHandler ScanCompleted;
        public static event EventHandler ScanStopped;
        public static event EventHandler<BluetoothDeviceStatusChangedArgs> DeviceStateChanged;

        #endregion

        #region Private Fields 

        static List<IDevice> _deviceList = new List<IDevice>();

        static IAdapter _adapter;
        static IBluetoothLE _ble = CrossBluetoothLE.Current;

        static bool _isInitialized = false;

        static BluetoothDeviceConnection _BTconnected = null;

        static Dictionary<Guid, IDevice> _pairedDevices = new Dictionary<Guid, IDevice>();
        static Dictionary<Guid, IDevice> _connectedDevices = new Dictionary<Guid, IDevice>();

        static Action<IEnumerable<IDevice>> _scanCompletedCallback;

        #endregion

        #region Public Properties 

        public static BluetoothState BluetoothStatus { get; private set; }
        public static bool IsServiceAvailable { get; private set; }

        /// <summary>
        /// Show wether service is currently scanning for devices 
        /// </summary>
        public static bool IsScanning { get; private set; }

        /// <summary>
        /// Current list of devices found in scan 
        /// </summary>
        public static IReadOnlyCollection<IDevice> Devices => new ReadOnlyCollection<IDevice>(_deviceList);
        #endregion
         
        #region CORE BLUETOOTH

        /// <summary>
        /// Method to prepare the plugin to connect to the BT device 
        /// </summary>
        public static void Initialize()
        {
            // Repeat calls return early so the event handlers are never attached twice.
            if (_isInitialized)
                return;

            // Setup BT 
            if (_ble != null)
            {
                _ble.StateChanged += _ble_StateChanged;

                // The state is read once here because StateChanged only reports later changes.
                BluetoothStatus = _ble.State;

                IsServiceAvailable = true;

                // hook up events for adapter 
                _adapter = CrossBluetoothLE.Current.Adapter;
                _adapter.DeviceDiscovered += _adapter_DeviceDiscovered;
                _adapter.ScanTimeoutElapsed += _adapter_ScanTimeoutElapsed;

                FireServiceStateChanged(_ble.State);
            }
            else
            {
                // Without a BLE implementation the adapter is never set, so the scan and connect
                // methods cannot be used afterwards.
                IsServiceAvailable = false;
                FireServiceStateChanged(BluetoothState.Unavailable);
            }

            _isInitialized = true;
        }

        private static void _ble_StateChanged(object sender, BluetoothStateChangedArgs e)
        {
            BluetoothStatus = _ble.State;

            FireServiceStateChanged(_ble.State);
        }

        private static void _adapter_ScanTimeoutElapsed(object sender, EventArgs e)
        {
            EndScan();

            ScanCompleted?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Ends a scan however it ended: timed out, stopped or unable to start.
        /// </summary>
        private static void EndScan()
        {
            IsScanning = false;

            // The callback is cleared after one call so each StartScan request with a callback is
            // answered once, with the devices found so far.
            if (_scanCompletedCallback != null)
            {
                _scanCompletedCallback(_deviceList.AsEnumerable());
                _scanCompletedCallback = null;
            }
        }

        private static void _adapter_DeviceDiscovered(object sender, DeviceEventArgs e)
        {
            // we are only interested in named devices
            if (!String.IsNullOrWhiteSpace(e.Device.Name))
            {
                // A device advertising more than once can be added more than once; the list is
                // only cleared when a new scan starts.
                _deviceList.Add(e.Device);

                DeviceDiscovered?.Invoke(null, new BluetoothDeviceDiscoveredArgs()
                {
                    Device = e.Device
                });
            }
        }

        static async Task ScanForDevices(ScanMode scanMode, int timeOut = 10000)
        {
            // Results from the previous scan are discarded before the new one starts.
            _deviceList.Clear();

            _adapter.ScanMode = scanMode;
            // The timeout is in milliseconds; the default of 10000 ends the scan after 10 s and
            // raises ScanTimeoutElapsed.
            _adapter.ScanTimeout = timeOut;

            try
            {
                await _adapter.StartScanningForDevicesAsync();
            }
            catch (Exception)
            {
                // A scan that cannot start, for example while Bluetooth is off, ends as stopped,
                // so later scans are not refused and a pending callback is answered.
                EndScan();
                ScanStopped?.Invoke(null, EventArgs.Empty);
            }
        }        

        static void FireServiceStateChanged(BluetoothState state)
        {
            ServiceStateChanged?.Invoke(null, new BluetoothServiceStatusChangedArgs()
            {
                Status = state
            });
        }

        #endregion

        #region Public Methods 

        public static void StartScan(ScanMode scanMode = ScanMode.Balanced)
        {
            // stop if already running 
            if (IsScanning)
                return;

            // IsScanning is set before the pool thread starts, so a second call refuses at once.
            IsScanning = true;
            // FYI, we do not need to await this call 
            Task.Run(async () =>
            {
                await ScanForDevices(scanMode);
            });
        }
        public static void StopScan()
        {
            Task.Run(async () =>
            {
                await _adapter.StopScanningForDevicesAsync();
                // IsScanning is cleared only after the adapter confirms the stop; a pending
                // callback is answered with the devices found so far, and ScanStopped fires after
                // that.
                EndScan();
                ScanStopped?.Invoke(null, EventArgs.Empty);
            });
        }
        public static async Task StopScanAsync()
        {
            await _adapter.StopScanningForDevicesAsync();
            // Unlike StopScan, this raises no ScanStopped event.
            EndScan();
        }

        #region reconnect
        public static void ReConnectToDevice(IDevice device)
        {
            if (device == null)
                throw new Exception();

            // Reconnect only applies to a device that went through ConnectToDevice and is still
            // the one held by the single shared connection; any other device is ignored without
            // error.
            if (_connectedDevices.ContainsKey(device.Id) && _BTconnected.Id == device.Id)
            {
                // On iOS a single connect attempt is made with no retry or counter.
                if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS)
                {
                    Task.Run(async () =>
                    {
                        return await _BTconnected.Connect();
                    });

                }
                else if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
                {
                    // The counter is static and shared by every device; it resets to 0 only on a
                    // successful connect or when the limit is reached.
                    if (reconectCount < 150)
                    {
                        Task.Run(async () =>
                        {
                            var result = await _BTconnected.Connect();
                            if (result)
                            {
                                reconectCount = 0;

                            }
                            else
                            {
                                reconectCount++;
                                await Task.Delay(2000);
                                // Each failed Android attempt waits 2 s and calls this method
                                // again on a pool thread, so a device that never answers is
                                // retried up to 150 times, roughly five minutes, before the
                                // counter resets and retries stop.
                                ReConnectToDevice(device);
                            }
                        });
                    }
                    else
                    {
                        reconectCount = 0;
                    }
                }

            }

        }

        #endregion

        public static void ConnectToDevice(IDevice device)
        {
            if (device == null)
                throw new Exception();

            // A device already recorded and reporting Connected is skipped; a recorded device in
            // any other state is connected again.
            if (_connectedDevices.ContainsKey(device.Id))
                if (device.State == DeviceState.Connected)
                    return;

            if (!_connectedDevices.ContainsKey(device.Id))
                _connectedDevices.Add(device.Id, device);

            // The StatusChanged handler is attached once, when the shared connection is first
            // created, so later device changes reuse the same forwarding to DeviceStateChanged.
            if (_BTconnected == null)
            {
                _BTconnected = BluetoothDeviceConnection.FromDevice(device);
                _BTconnected.StatusChanged += (sender, e) => { DeviceStateChanged?.Invoke(null, e); };
            }

            // Only one connection object exists for the whole app; connecting to a different
            // device re-points it through ChangeDevice instead of creating a second one.
            if (_BTconnected.Id != device.Id)
                BluetoothDeviceConnection.ChangeDevice(device);

            // The connect result is not observed here; callers learn the outcome only through
            // DeviceStateChanged.
            Task.Run(async () =>
            {
                return await _BTconnected.Connect();
            });
        }
        public static async Task ConnectToDeviceAsync(IDevice device)
        {
            if (device == null)
                throw new Exception();

            if (_connectedDevices.ContainsKey(device.Id))
                if (device.State == DeviceState.Connected)
                    return;

            if (!_connectedDevices.ContainsKey(device.Id))
                _connectedDevices.Add(device.Id, device);

            if (_BTconnected == null)
            {
                _BTconnected = BluetoothDeviceConnection.FromDevice(device);
                _BTconnected.StatusChanged += (sender, e) => { DeviceStateChanged?.Invoke(null, e); };
            }

            if(_BTconnected.Id != device.Id)
                BluetoothDeviceConnection.ChangeDevice(device);

            await _BTconnected.Connect();
        }

        public static void DisconnetFromDevice(IDevice device)
        {
            if (device == null)
                throw new Exception();

            // Devices never passed to a connect method are ignored, so no disconnect is sent for
            // them.
            if (!_connectedDevices.ContainsKey(device.Id))
                return;

            // The device is removed from the record before the disconnect finishes, so a failed
            // disconnect still leaves it treated as not connected. As in ConnectToDevice, the
            // shared connection is re-pointed to the device first.
            _connectedDevices.Remove(device.Id);
            if (_BTconnected.Id != device.Id)
                BluetoothDeviceConnection.ChangeDevice(device);
            Task.Run(async () => { return await _BTconnected.Disconnect(); });
        }
        public static async Task DisconnetFromDeviceAsync(IDevice device)
        {
            if (device == null)
                throw new Exception();

            if (!_connectedDevices.ContainsKey(device.Id))
                return;

            _connectedDevices.Remove(device.Id);
            if (_BTconnected.Id != device.Id)
                BluetoothDeviceConnection.ChangeDevice(device);
            await _BTconnected.Disconnect();
        }

        /// <summary>
        /// The callback is stored even when a scan is already running, so it replaces any earlier
        /// callback and fires when the current scan times out.
        /// </summary>
        public static void StartScan(Action<IEnumerable<IDevice>> onScanCompleted, ScanMode scanMode = ScanMode.Balanced)
        {
            _scanCompletedCallback = onScanCompleted;

            // stop if already running 
            if (!IsScanning)
            {
                IsScanning = true;
                // FYI, we do not need to await this call 
                Task.Run(async () =>
                {
                    await ScanForDevices(scanMode);
                });
            }
        }

        /// <summary>
        /// Looks in the last scan results first; only on a miss does it start a new balanced scan
        /// and answer when that scan times out.
        /// </summary>
        public static void FindDevice(Guid id, Action<IDevice> onCompleted)
        {
            var device = _deviceList.Where(d => d.Id == id).FirstOrDefault();

            if (device != null)
            {
                onCompleted(device);
                return;
            }

            // if null search for matching device
            StartScan((foundDevices) =>
            {
                // find the one  
                device = foundDevices.Where(d => d.Id == id).FirstOrDefault();
                // Called with null when the new scan finishes without finding the id.
                onCompleted(device);

            }, ScanMode.Balanced);
        }


        #endregion
    }
}
