/*
 * Defines what a Bluetooth device layer reports: a device's connection state (disconnected,
 * connected, or lost), a newly discovered device, and the Plugin.BLE BluetoothState of the
 * service.
 */
using System;
using Plugin.BLE.Abstractions.Contracts;

namespace Renriro.Devices
{
    public enum BluetoothDeviceStatus
    {
        Disconnected,
        Connected,
        ConnectionLost
    }

    public class BluetoothDeviceStatusChangedArgs : EventArgs
    {
        public IDevice Device { get; set; }
        public BluetoothDeviceStatus Status { get; set; }
    }

    public class BluetoothDeviceDiscoveredArgs : EventArgs
    {
        public IDevice Device { get; set; }
    }

    public class BluetoothServiceStatusChangedArgs : EventArgs
    {
        public BluetoothState Status { get; set; }
    }
}
