// Stand-in for Plugin.BLE's CrossBluetoothLE and its Android adapter: the devices in range are the heart-rate belts
// the Device program or a test adds (BluetoothRange); a scan finds those advertising the asked services, a connect
// to a device out of range waits until it is cancelled, as on a phone. Events come on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    public static class CrossBluetoothLE
    {
        public static IBluetoothLE Current { get; } = new BluetoothLE();
    }

    class BluetoothLE : IBluetoothLE
    {
        public IAdapter Adapter { get; } = new Adapter();
        public bool IsOn => true;
    }

    static class MainThread
    {
        public static void Run(Action action)
        {
            if (Xamarin.Forms.Device.IsInvokeRequired)
                Xamarin.Forms.Device.BeginInvokeOnMainThread(action);
            else
                action();
        }
    }

    /// <summary>The devices in range of this "phone".</summary>
    public static class BluetoothRange
    {
        static readonly List<HeartRateBelt> _devices = new List<HeartRateBelt>();

        public static IReadOnlyList<HeartRateBelt> Devices { get { lock (_devices) return _devices.ToList(); } }

        internal static event Action<HeartRateBelt> DeviceCameInRange;

        /// <summary>Puts a belt in range; without an id it gets one derived from its name, so it is the same belt after a restart.</summary>
        public static HeartRateBelt AddHeartRateBelt(string name, Guid? id = null)
        {
            var belt = new HeartRateBelt(id ?? new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(name))), name);
            lock (_devices)
                _devices.Add(belt);
            DeviceCameInRange?.Invoke(belt);
            return belt;
        }
    }

    /// <summary>A belt offering the Heart Rate service (0x180D) with its Heart Rate Measurement characteristic (0x2A37).</summary>
    public class HeartRateBelt : IDevice, IService, ICharacteristic
    {
        public static readonly Guid HeartRateService = Guid.Parse("0000180d-0000-1000-8000-00805f9b34fb");
        public static readonly Guid HeartRateMeasurement = Guid.Parse("00002a37-0000-1000-8000-00805f9b34fb");

        internal bool Updating;

        internal HeartRateBelt(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        public Guid Id { get; }
        public string Name { get; }
        public byte[] Value { get; private set; }

        /// <summary>A device's text is its name, as Plugin.BLE's devices give it.</summary>
        public override string ToString() => Name;
        public event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;

        public Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default)
            => Task.FromResult<IService>(id == HeartRateService ? this : null);

        public Task<ICharacteristic> GetCharacteristicAsync(Guid id)
            => Task.FromResult<ICharacteristic>(id == HeartRateMeasurement ? this : null);

        public Task StartUpdatesAsync(CancellationToken cancellationToken = default)
        {
            Updating = true;
            return Task.CompletedTask;
        }

        /// <summary>Sends a measurement: flags 0 (rate as one byte), then the rate.</summary>
        public void PushHeartRate(int bpm)
        {
            Value = new byte[] { 0, (byte)bpm };
            if (Updating)
                MainThread.Run(() => ValueUpdated?.Invoke(this, new CharacteristicUpdatedEventArgs { Characteristic = this }));
        }
    }

    class Adapter : IAdapter
    {
        Func<IDevice, bool> _scanFilter;

        public Adapter()
        {
            BluetoothRange.DeviceCameInRange += d => { if (_scanFilter?.Invoke(d) == true) Raise(DeviceDiscovered, d); };
        }

        public int ScanTimeout { get; set; } = 10000;
        public event EventHandler<DeviceEventArgs> DeviceDiscovered;
        public event EventHandler<DeviceEventArgs> DeviceConnected;
        public event EventHandler<DeviceEventArgs> DeviceDisconnected;
        public event EventHandler ScanTimeoutElapsed;

        void Raise(EventHandler<DeviceEventArgs> handler, IDevice device)
            => MainThread.Run(() => handler?.Invoke(this, new DeviceEventArgs { Device = device }));

        public async Task StartScanningForDevicesAsync(Guid[] serviceUuids = null, Func<IDevice, bool> deviceFilter = null, bool allowDuplicatesKey = false, CancellationToken cancellationToken = default)
        {
            _scanFilter = d => (serviceUuids == null || serviceUuids.Contains(HeartRateBelt.HeartRateService)) && (deviceFilter == null || deviceFilter(d));
            foreach (var device in BluetoothRange.Devices.Where(_scanFilter))
                Raise(DeviceDiscovered, device);
            try
            {
                await Task.Delay(ScanTimeout, cancellationToken);
                MainThread.Run(() => ScanTimeoutElapsed?.Invoke(this, EventArgs.Empty));
            }
            catch (TaskCanceledException)
            {
            }
            finally
            {
                _scanFilter = null;
            }
        }

        public async Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            if (!BluetoothRange.Devices.Contains(device))
                await Task.Delay(Timeout.Infinite, cancellationToken);
            Raise(DeviceConnected, device);
        }

        public async Task<IDevice> ConnectToKnownDeviceAsync(Guid deviceGuid, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
        {
            var device = BluetoothRange.Devices.FirstOrDefault(d => d.Id == deviceGuid);
            if (device == null)
                await Task.Delay(Timeout.Infinite, cancellationToken);
            Raise(DeviceConnected, device);
            return device;
        }

        public Task DisconnectDeviceAsync(IDevice device)
        {
            if (device is HeartRateBelt belt)
                belt.Updating = false;
            Raise(DeviceDisconnected, device);
            return Task.CompletedTask;
        }
    }
}
