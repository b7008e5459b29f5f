// Lays out a WrapPanel, reads an embedded resource, and scans the simulated Bluetooth radio of
// stubs/Plugin.BLE. Xamarin.Forms runs on the Android stand-in's platform (stubs/Android).
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BLE;
using Renriro;
using Renriro.Devices;
using Renriro.Forms.Controls;
using Xamarin.Forms;

Xamarin.Forms.Forms.Init(null, null);

// WrapPanel: five boxes in rows of at most 200 units.
var panel = new WrapPanel { ItemSpacing = 10, IsPlatformEnabled = true };
foreach (var width in new[] { 60, 80, 50, 120, 40 })
    panel.Children.Add(new BoxView { WidthRequest = width, HeightRequest = width / 2, IsPlatformEnabled = true });
var size = panel.Measure(200, double.PositiveInfinity).Request;
panel.Layout(new Rectangle(0, 0, 200, size.Height));
Console.WriteLine($"WrapPanel measured {size.Width} x {size.Height}:");
foreach (var child in panel.Children)
    Console.WriteLine($"  {child.Bounds}");

// An embedded resource through PackUri.
var uri = PackUri.FromString("Renriro.Example;greeting.txt");
using (var reader = new StreamReader(ResourceService.GetResourceStream(uri)))
    Console.WriteLine($"{uri}: {reader.ReadToEnd().Trim()}");

// Bluetooth: scan, connect to the device found, disconnect.
CrossBluetoothLE.Radio.PutInRange("Heart sensor");
BluetoothDeviceManager.ServiceStateChanged += (s, e) => Console.WriteLine($"Bluetooth: {e.Status}");
BluetoothDeviceManager.DeviceDiscovered += (s, e) => Console.WriteLine($"Discovered: {e.Device.Name}");
BluetoothDeviceManager.DeviceStateChanged += (s, e) => Console.WriteLine($"{e.Device.Name}: {e.Status}");
BluetoothDeviceManager.Initialize();
var scanned = new TaskCompletionSource<bool>();
Console.WriteLine("Scanning for 10 s...");
BluetoothDeviceManager.StartScan(devices => scanned.TrySetResult(true));
await scanned.Task;
var device = BluetoothDeviceManager.Devices.First();
await BluetoothDeviceManager.ConnectToDeviceAsync(device);
await BluetoothDeviceManager.DisconnetFromDeviceAsync(device);
