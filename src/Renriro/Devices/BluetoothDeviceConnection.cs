/*
 * Tracks the connection state of one Bluetooth LE device through the Plugin.BLE adapter and raises
 * StatusChanged when that device connects, disconnects or loses its connection. FromDevice builds
 * an instance that stores the device and hooks the three adapter events. Each handler drops events
 * for other devices, updates Status, then fires StatusChanged. The device sits in a static field,
 * so every instance and ChangeDevice share one target, and Connect, Disconnect, Id and the event
 * filters all follow whichever device was set last.
 */
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using System;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;

namespace Renriro.Devices
{
    class BluetoothDeviceConnection
    {
        /// <summary>
        /// Static, so the constructor and ChangeDevice overwrite it for every instance at once.
        /// </summary>
        static IDevice _device;

        IAdapter _adapter;

        /// <summary>
        /// Returns null instead of throwing for a null device; otherwise the new instance becomes
        /// the shared target device.
        /// </summary>
        public static BluetoothDeviceConnection FromDevice(IDevice device)
        {
            if (device == null)
            {
                return null;
            }

            return new BluetoothDeviceConnection(device);
        }

        /// <summary>
        /// A null device is ignored and the current target is kept; existing instances then filter
        /// adapter events by the new device's Id.
        /// </summary>
        public static void ChangeDevice(IDevice device)
        {
            if (device == null)
            {
                return;
            }
            _device = device;
        }
        public event EventHandler<BluetoothDeviceStatusChangedArgs> StatusChanged;

        private BluetoothDeviceConnection(IDevice device)
        {
            _device = device;
            _adapter = Plugin.BLE.CrossBluetoothLE.Current.Adapter;                        
           // Removing the handler before adding it keeps this instance attached at most once to
           // each adapter event.
           _adapter.DeviceConnected -= _adapter_DeviceConnected;
            _adapter.DeviceConnected += _adapter_DeviceConnected;

            _adapter.DeviceDisconnected -= _adapter_DeviceDisconnected;
            _adapter.DeviceDisconnected += _adapter_DeviceDisconnected;

            _adapter.DeviceConnectionLost -= _adapter_DeviceConnectionLost;
            _adapter.DeviceConnectionLost += _adapter_DeviceConnectionLost;
        }

        /// <summary>
        /// Sets no adapter and subscribes to no events; only instances made by FromDevice receive
        /// status changes.
        /// </summary>
        public BluetoothDeviceConnection()
        {
        }

        private void FireStateChangedEvent(BluetoothDeviceStatus status)
        {
            // Nothing is raised without subscribers; the handlers assign Status before calling
            // here, so subscribers reading the property see the new value.
            if (StatusChanged != null)
            {
                var args = new BluetoothDeviceStatusChangedArgs() { Device = _device, Status = status };
                StatusChanged(this.Status, args);
            }
        }

        /// <summary>
        /// The adapter reports every device; only changes of the current device are passed on.
        /// </summary>
        private void _adapter_DeviceConnectionLost(object sender, DeviceErrorEventArgs e)
        {
            if (e.Device.Id != _device.Id)
                return;
            Status = BluetoothDeviceStatus.ConnectionLost;
            FireStateChangedEvent(BluetoothDeviceStatus.ConnectionLost);
        }

        private void _adapter_DeviceConnected(object sender, DeviceEventArgs e)
        {
            if (e.Device.Id != _device.Id)
                return;
            Status = BluetoothDeviceStatus.Connected;
            FireStateChangedEvent(BluetoothDeviceStatus.Connected);
        }

        private void _adapter_DeviceDisconnected(object sender, DeviceEventArgs e)
        {
            if (e.Device.Id != _device.Id)
                return;
            Status = BluetoothDeviceStatus.Disconnected;
            FireStateChangedEvent(BluetoothDeviceStatus.Disconnected);
        }

        public Guid Id { get { return _device.Id; } }
        public BluetoothDeviceStatus Status { get; private set; }

        public async Task<bool> Connect()
        {
            try
            {
                // Only DeviceConnectionException becomes false; any other exception from the
                // adapter reaches the caller.
                await _adapter.ConnectToDeviceAsync(BluetoothDeviceConnection._device);
                return true;
            }
            catch (DeviceConnectionException)
            {
                return false;
            }
        }

        public async Task<bool> Disconnect()
        {
            try
            {
                await _adapter.DisconnectDeviceAsync(BluetoothDeviceConnection._device);
                return true;
            }
            catch (DeviceConnectionException)
            {
                return false;
            }
        }
    }
}
