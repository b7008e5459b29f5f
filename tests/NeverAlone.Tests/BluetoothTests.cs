/*
 * Exercises the static BluetoothDeviceManager against the simulated CrossBluetoothLE.Radio, which
 * each test drives by putting devices in or out of range, dropping links or switching the radio
 * off. Every test instance subscribes to DeviceStateChanged on construction and unsubscribes on
 * disposal, so _statuses holds only the status reports raised during that one test, in order. The
 * manager and the radio are static and shared, so a test that changes the radio puts it back and
 * leaves its devices disconnected. Until lets a test wait for work the manager finishes in the
 * background.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Renriro.Devices;
using Xunit;

/// <summary>BluetoothDeviceManager over the simulated radio. A scan lasts its 10 s timeout.</summary>
public class BluetoothTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for every test, so this list starts empty for each one even
    /// though the manager it listens to is static.
    /// </summary>
    readonly List<BluetoothDeviceStatus> _statuses = new List<BluetoothDeviceStatus>();

    public BluetoothTests()
    {
        BluetoothDeviceManager.Initialize();
        BluetoothDeviceManager.DeviceStateChanged += OnDeviceStateChanged;
    }

    public void Dispose() => BluetoothDeviceManager.DeviceStateChanged -= OnDeviceStateChanged;

    /// <summary>
    /// Records each reported status in arrival order; the lock guards the list in case the event is
    /// raised off the test's thread.
    /// </summary>
    void OnDeviceStateChanged(object sender, BluetoothDeviceStatusChangedArgs e)
    {
        lock (_statuses) _statuses.Add(e.Status);
    }

    /// <summary>
    /// Polls up to 100 times with 50 ms gaps, about 5 s in all, and then asserts, so a condition
    /// that never turns true fails the test instead of hanging it.
    /// </summary>
    static async Task Until(Func<bool> condition)
    {
        for (int i = 0; i < 100 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition());
    }

    [Fact]
    public async Task ScanConnectAndDisconnect()
    {
        var sensor = CrossBluetoothLE.Radio.PutInRange("Heart sensor");
        // A device without a name is put in range so the scan result can be checked for leaving
        // nameless devices out.
        CrossBluetoothLE.Radio.PutInRange(null);
        var discovered = new List<IDevice>();
        EventHandler<BluetoothDeviceDiscoveredArgs> onDiscovered = (s, e) => discovered.Add(e.Device);
        BluetoothDeviceManager.DeviceDiscovered += onDiscovered;
        // Counts ScanCompleted events; the test waits on it once for each of its two scans.
        var scansCompleted = new SemaphoreSlim(0);
        EventHandler onCompleted = (s, e) => scansCompleted.Release();
        BluetoothDeviceManager.ScanCompleted += onCompleted;
        var calls = 0;
        IEnumerable<IDevice> found = null;

        // The callback counts its calls so that the second scan, started without a callback, can
        // be shown not to call this one again.
        BluetoothDeviceManager.StartScan(devices => { calls++; found = devices.ToList(); });
        await scansCompleted.WaitAsync();
        BluetoothDeviceManager.DeviceDiscovered -= onDiscovered;

        Assert.Contains(sensor, found);
        Assert.DoesNotContain(found, d => d.Name == null);
        Assert.Contains(sensor, discovered);
        Assert.Contains(sensor, BluetoothDeviceManager.Devices);

        await BluetoothDeviceManager.ConnectToDeviceAsync(sensor);
        Assert.Equal(DeviceState.Connected, sensor.State);
        await BluetoothDeviceManager.DisconnetFromDeviceAsync(sensor);
        Assert.Equal(DeviceState.Disconnected, sensor.State);
        // Exactly one Connected and one Disconnected are expected, one for each call above.
        Assert.Equal(new[] { BluetoothDeviceStatus.Connected, BluetoothDeviceStatus.Disconnected }, _statuses);

        BluetoothDeviceManager.StartScan();
        await scansCompleted.WaitAsync();
        BluetoothDeviceManager.ScanCompleted -= onCompleted;
        // Still 1 after the second scan, so a scan callback is used for that scan only.
        Assert.Equal(1, calls);
    }

    [Fact]
    public async Task FindDeviceScansOnlyForADeviceNotInTheLastScan()
    {
        var lamp = CrossBluetoothLE.Radio.PutInRange("Lamp");
        // RunContinuationsAsynchronously keeps the awaiting test from resuming inline inside the
        // manager's callback.
        var found = new TaskCompletionSource<IDevice>(TaskCreationOptions.RunContinuationsAsynchronously);

        BluetoothDeviceManager.FindDevice(lamp.Id, d => found.TrySetResult(d));
        // The lamp is new to the radio and in no earlier scan result, so FindDevice has to scan
        // and cannot answer before returning.
        Assert.False(found.Task.IsCompleted);
        Assert.Same(lamp, await found.Task);

        IDevice again = null;
        // The lamp is now in the last scan, so this call is expected to answer at once; again is
        // read right after with no waiting.
        BluetoothDeviceManager.FindDevice(lamp.Id, d => again = d);
        Assert.Same(lamp, again);
    }

    [Fact]
    public async Task AScanThatCannotStartAnswersItsCallbackAndEnds()
    {
        // With the radio off the scan cannot start; the callback is expected to receive null, and
        // IsScanning must be false afterwards.
        CrossBluetoothLE.Radio.Switch(false);
        var answered = false;
        try
        {
            BluetoothDeviceManager.FindDevice(Guid.NewGuid(), d => answered = d == null);
            await Until(() => answered);
        }
        finally
        {
            // The radio is shared by every test, so it is switched back on even when the wait
            // fails.
            CrossBluetoothLE.Radio.Switch(true);
        }
        Assert.False(BluetoothDeviceManager.IsScanning);
    }

    [Fact]
    public async Task EachOfTwoConnectedDevicesIsDisconnectedAndReportedOnItsOwn()
    {
        var first = CrossBluetoothLE.Radio.PutInRange("First");
        var second = CrossBluetoothLE.Radio.PutInRange("Second");
        await BluetoothDeviceManager.ConnectToDeviceAsync(first);
        await BluetoothDeviceManager.ConnectToDeviceAsync(second);

        // The drop adds no status of its own to the expected list below; only the reconnect of
        // first is reported.
        CrossBluetoothLE.Radio.DropConnection(first);
        await BluetoothDeviceManager.ConnectToDeviceAsync(first);
        await BluetoothDeviceManager.DisconnetFromDeviceAsync(second);
        Assert.Equal(DeviceState.Connected, first.State);
        Assert.Equal(DeviceState.Disconnected, second.State);

        await BluetoothDeviceManager.ConnectToDeviceAsync(second);
        BluetoothDeviceManager.DisconnetFromDevice(first);
        await Until(() => first.State == DeviceState.Disconnected);
        Assert.Equal(DeviceState.Connected, second.State);
        // Six reports in call order: connect first, connect second, reconnect first, disconnect
        // second, connect second, disconnect first.
        Assert.Equal(new[] { BluetoothDeviceStatus.Connected, BluetoothDeviceStatus.Connected, BluetoothDeviceStatus.Connected,
            BluetoothDeviceStatus.Disconnected, BluetoothDeviceStatus.Connected, BluetoothDeviceStatus.Disconnected }, _statuses);
        // Leaves second disconnected so later tests start with no connected device.
        await BluetoothDeviceManager.DisconnetFromDeviceAsync(second);
    }

    [Fact]
    public async Task ConnectingToADeviceOutOfRangeOrDisconnectingOneNeverConnectedChangesNothing()
    {
        var away = CrossBluetoothLE.Radio.PutInRange("Away");
        CrossBluetoothLE.Radio.TakeOutOfRange(away);
        var stranger = CrossBluetoothLE.Radio.PutInRange("Stranger");

        await BluetoothDeviceManager.ConnectToDeviceAsync(away);
        await BluetoothDeviceManager.DisconnetFromDeviceAsync(stranger);
        BluetoothDeviceManager.DisconnetFromDevice(stranger);

        Assert.Equal(DeviceState.Disconnected, away.State);
        // Neither the failed connect nor disconnecting a device that was never connected may
        // report a status.
        Assert.Empty(_statuses);
    }

    [Fact]
    public async Task AndroidReconnectRetriesUntilTheDeviceAnswersAndStopsAtItsLimit()
    {
        Xamarin.Forms.Forms.Init(null, null);
        var watch = CrossBluetoothLE.Radio.PutInRange("Watch");
        await BluetoothDeviceManager.ConnectToDeviceAsync(watch);
        CrossBluetoothLE.Radio.TakeOutOfRange(watch);
        // Taking a connected device out of range is expected to report ConnectionLost.
        Assert.Equal(BluetoothDeviceStatus.ConnectionLost, _statuses.Last());

        // reconectCount is a public static field, so the test resets it before each run and reads
        // it to follow the retries.
        BluetoothDeviceManager.reconectCount = 0;
        BluetoothDeviceManager.ReConnectToDevice(watch);
        // A count above 0 shows at least one retry has failed while the watch was out of range.
        await Until(() => BluetoothDeviceManager.reconectCount > 0);
        CrossBluetoothLE.Radio.BringBackInRange(watch);
        await Until(() => watch.State == DeviceState.Connected);
        // A successful reconnect is expected to reset the count to 0.
        Assert.Equal(0, BluetoothDeviceManager.reconectCount);

        CrossBluetoothLE.Radio.TakeOutOfRange(watch);
        // Starting at 150 puts the count past the retry limit, so the test expects the manager to
        // give up and set the count back to 0 within 300 ms.
        BluetoothDeviceManager.reconectCount = 150;
        BluetoothDeviceManager.ReConnectToDevice(watch);
        await Task.Delay(300);
        Assert.Equal(0, BluetoothDeviceManager.reconectCount);
    }
}
