// Stand-in for Plugin.BLE's platform implementation: a simulated Bluetooth radio and the devices
// around it. A caller that plays the world puts devices in range, takes them out of range,
// switches the radio and drops connections; scans and connections then behave accordingly.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static BluetoothRadio Radio { get; } = new BluetoothRadio();
        public static IBluetoothLE Current => Radio;
    }
}

namespace Plugin.BLE.Abstractions
{
    public class BluetoothRadio : IBluetoothLE
    {
        readonly RadioAdapter _adapter;
        internal readonly List<RadioDevice> InRange = new List<RadioDevice>();

        public BluetoothRadio() { _adapter = new RadioAdapter(this); }

        public BluetoothState State { get; private set; } = BluetoothState.On;
        public IAdapter Adapter => _adapter;
        public event EventHandler<BluetoothStateChangedArgs> StateChanged;

        public void Switch(bool on)
        {
            var old = State;
            State = on ? BluetoothState.On : BluetoothState.Off;
            if (!on)
                foreach (var device in InRange.ToList())
                    _adapter.Lose(device, "Bluetooth was switched off.");
            if (old != State)
                StateChanged?.Invoke(this, new BluetoothStateChangedArgs(old, State));
        }

        /// <summary>A device starts advertising near the phone; name may be null for an unnamed one.</summary>
        public IDevice PutInRange(string name)
        {
            var device = new RadioDevice(name);
            lock (InRange) InRange.Add(device);
            return device;
        }

        public void BringBackInRange(IDevice device)
        {
            lock (InRange) InRange.Add((RadioDevice)device);
        }

        public void TakeOutOfRange(IDevice device)
        {
            lock (InRange) InRange.Remove((RadioDevice)device);
            _adapter.Lose((RadioDevice)device, "The device went out of range.");
        }

        public void DropConnection(IDevice device) => _adapter.Lose((RadioDevice)device, "The connection was dropped.");

        internal bool Reaches(IDevice device)
        {
            lock (InRange) return State == BluetoothState.On && InRange.Contains(device);
        }
    }

    class RadioDevice : IDevice
    {
        public RadioDevice(string name) { Name = name; }
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; }
        public DeviceState State { get; internal set; }
    }

    class RadioAdapter : IAdapter
    {
        readonly BluetoothRadio _radio;
        CancellationTokenSource _scan;

        public RadioAdapter(BluetoothRadio radio) { _radio = radio; }

        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceConnected;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        public event EventHandler ScanTimeoutElapsed;
        public ScanMode ScanMode { get; set; }
        public int ScanTimeout { get; set; } = 10000;

        /// <summary>
        /// Only devices already in range when the scan starts are discovered, once each; unlike
        /// Plugin.BLE, a device put in range during the scan is never reported.
        /// </summary>
        public async Task StartScanningForDevicesAsync()
        {
            if (_radio.State != BluetoothState.On)
                throw new InvalidOperationException("Bluetooth is off.");
            var scan = new CancellationTokenSource();
            _scan = scan;
            List<RadioDevice> found;
            lock (_radio.InRange) found = _radio.InRange.Where(_radio.Reaches).ToList();
            foreach (var device in found)
                DeviceDiscovered?.Invoke(this, new DeviceEventArgs { Device = device });
            try { await Task.Delay(ScanTimeout, scan.Token); }
            catch (TaskCanceledException) { return; }
            ScanTimeoutElapsed?.Invoke(this, System.EventArgs.Empty);
        }

        public Task StopScanningForDevicesAsync()
        {
            _scan?.Cancel();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Connecting is instant here: the state goes straight to Connected with no Connecting
        /// step. Because the method is not async, an out-of-range device throws from the call
        /// itself instead of faulting the returned task, which is what Plugin.BLE's async method
        /// does.
        /// </summary>
        public Task ConnectToDeviceAsync(IDevice device)
        {
            if (!_radio.Reaches(device))
                throw new DeviceConnectionException(device.Id, device.Name, "The device is not in range.");
            ((RadioDevice)device).State = DeviceState.Connected;
            DeviceConnected?.Invoke(this, new DeviceEventArgs { Device = device });
            return Task.CompletedTask;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            if (device.State == DeviceState.Connected)
            {
                ((RadioDevice)device).State = DeviceState.Disconnected;
                DeviceDisconnected?.Invoke(this, new DeviceEventArgs { Device = device });
            }
            return Task.CompletedTask;
        }

        internal void Lose(RadioDevice device, string reason)
        {
            if (device.State != DeviceState.Connected)
                return;
            device.State = DeviceState.Disconnected;
            DeviceConnectionLost?.Invoke(this, new DeviceErrorEventArgs { Device = device, ErrorMessage = reason });
        }
    }
}
