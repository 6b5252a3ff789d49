using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Text;
using System.Runtime.CompilerServices;
using Plugin.BLE.Abstractions.EventArgs;
using System.Threading.Tasks;
using System.Threading;
using Acr.UserDialogs;
using Plugin.BLE.Abstractions;
using Lannetra.Core.Resources;
using Xamarin.Forms;
using Lannetra.Core.DependencyServices;
using Xamarin.Essentials;

namespace Lannetra.Core.Services
{
    /// <summary>
    /// Finds belts that advertise the heart rate service, connects to one, and reports each
    /// measurement through HeartBeatValue and HearthBeatValueChanged. This instance keeps exactly
    /// one of the adapter's DeviceConnected and DeviceDisconnected handlers attached at a time.
    /// </summary>
    public class BluetoothService : INotifyPropertyChanged
    {
        static BluetoothService _instance;

        //service uuid + attribute uuid
        private Guid SERVICE_HEARTRATE = Guid.ParseExact("0000180d-0000-1000-8000-00805f9b34fb", "d");
        /// <summary>
        /// These ids are the Bluetooth SIG 16-bit numbers 0x180D (Heart Rate service) and 0x2A37
        /// (Heart Rate Measurement characteristic), placed in the Bluetooth base UUID.
        /// </summary>
        private Guid ATTRIBUTE_HEARTHRATE = Guid.ParseExact("00002a37-0000-1000-8000-00805f9b34fb", "d");

        private bool _hasDeviceConnected;
        public event EventHandler<int> HearthBeatValueChanged;

        // The Bluetooth adapter used across the app.
        private readonly IAdapter _adapter;

        // Cancellation token for cancelling BT operations.
        private CancellationTokenSource _cancellationToken;

        // The ObservableCollection of nearby BLE devices.
        private ObservableCollection<IDevice> _devices;

        // Currently connected BLE device.
        private IDevice _connectedDevice;


        // Flag to track if Bluetooth is currently scanning.
        private bool _isScanning;

        // Last received heart rate value.
        private int _heartBeatValue;

        /// <summary>
        /// Created on first access and reused afterwards. The constructor hooks adapter events, so
        /// each new instance adds its own handlers.
        /// </summary>
        public static BluetoothService Instance => _instance ?? (_instance = new BluetoothService());
        public BluetoothService()
        {
            _adapter = CrossBluetoothLE.Current.Adapter;

            // 15000 ms gives a 15 second scan, after which ScanTimeoutElapsed resets the scan
            // state.
            _adapter.ScanTimeout = 15000; //in Milliseconds

            // Attached once here. From then on the connect and disconnect handlers swap it with
            // DeviceDisconnected.
            _adapter.DeviceConnected += Adapter_DeviceConnected;

            Devices = new ObservableCollection<IDevice>();
        }

        public void StartScanForDevices()
        {
            // A non-null token means a scan is still running, so a second call is ignored. The
            // token is cleared only when the scan times out or fails, or a device connects.
            if (_cancellationToken != null)
            {
                return;
            }
            // Cleared first so the list shows only devices found by this scan.
            Devices.Clear();
            // Set cancellation token param for when scanning needs to be cancelled.
            _cancellationToken = new CancellationTokenSource();

            // Start scanning for BLE devices.
            _adapter.DeviceDiscovered += Adapter_DeviceDiscovered;
            _adapter.ScanTimeoutElapsed += Adapter_ScanTimeoutElapsed;
            // Only devices advertising the heart rate service are reported. The task is not
            // awaited, so the method returns and IsScanning turns true while the scan is still
            // running. A scan that fails (Bluetooth switched off) is logged and ends as a timed-out
            // one, so a later scan can start.
            _adapter.StartScanningForDevicesAsync(new[]{SERVICE_HEARTRATE}, null, false, _cancellationToken.Token).ContinueWith(t =>
            {
                DependencyService.Get<ILogging>().LogCrash(t.Exception, "Bluetooth scan error");
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => Adapter_ScanTimeoutElapsed(this, EventArgs.Empty));
            }, TaskContinuationOptions.OnlyOnFaulted);

            IsScanning = true;
        }

        /// <summary>
        /// Gives the connection 10 seconds. Success is handled in Adapter_DeviceConnected. A
        /// timeout shows an error toast without logging, and any other failure is also logged.
        /// </summary>
        public async Task ConnectToDevice(IDevice device)
        {
            CancellationTokenSource cts = new CancellationTokenSource(10000);
            try
            {
                UserDialogs.Instance.ShowLoading(Strings.bluetooth_connecting);
                // The two flags turn off auto-connect and forced BLE transport.
                await _adapter.ConnectToDeviceAsync(device, new ConnectParameters(false, false), cts.Token);
                UserDialogs.Instance.Toast(new ToastConfig(Strings.bluetooth_connected));
            }
            catch(TaskCanceledException)
            {
                UserDialogs.Instance.Toast(new ToastConfig(Strings.bluetooth_connection_error));
            }
            catch (Exception e)
            {
                UserDialogs.Instance.Toast(new ToastConfig(Strings.bluetooth_connection_error));
                DependencyService.Get<ILogging>().LogCrash(e, "Bluetooth connection error");
            }
            finally
            {
                // Runs on every path so the loading dialog never stays open.
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Reconnects silently to the belt saved by Adapter_DeviceConnected. It shows no loading
        /// dialog and no error toast, and failures are only logged.
        /// </summary>
        public async Task ConnectToLastDevice()
        {
            if(HasDeviceConnected)
            {
                return;
            }

            // Empty means no belt has connected yet.
            string lastConnectedDeviceId = Preferences.Get("LastHeartRateBeltId", string.Empty);

            if(string.IsNullOrEmpty(lastConnectedDeviceId))
            {
                return;
            }

            CancellationTokenSource cts = new CancellationTokenSource(10000);
            try
            {
                // The stored value comes from Device.Id.ToString(), so Guid.Parse reads it back.
                // Any parse or connect error lands in the catch below.
                await _adapter.ConnectToKnownDeviceAsync(Guid.Parse(lastConnectedDeviceId), new ConnectParameters(false, false), cts.Token);
                UserDialogs.Instance.Toast(new ToastConfig(Strings.bluetooth_connected));
            }
            catch (Exception e)
            {
                DependencyService.Get<ILogging>().LogCrash(e, "Bluetooth connection to know device error");
            }

        }

        public async Task DisconnectDevice()
        {
            // ConnectedDevice is cleared by Adapter_DeviceDisconnected, not here.
            await _adapter.DisconnectDeviceAsync(ConnectedDevice);
            UserDialogs.Instance.Toast(new ToastConfig(Strings.bluetooth_disconnected));
        }

        private void Adapter_DeviceDisconnected(object sender, DeviceEventArgs e)
        {
            // Swap back so the next connection, manual or remembered, is handled again.
            _adapter.DeviceDisconnected -= Adapter_DeviceDisconnected;
            _adapter.DeviceConnected += Adapter_DeviceConnected;
            // Also sets HasDeviceConnected to false, which lets ConnectToLastDevice try again.
            ConnectedDevice = null;
        }

        // Called when a device is connected.
        private void Adapter_DeviceConnected(object sender, DeviceEventArgs e)
        {
            // Stop looking for BLE devices.
            _adapter.DeviceDiscovered -= Adapter_DeviceDiscovered;
            _adapter.ScanTimeoutElapsed -= Adapter_ScanTimeoutElapsed;
            IsScanning = false;
            // The scan ends once a device connects. Disposing and clearing the token lets
            // StartScanForDevices start a new scan later.
            _cancellationToken?.Cancel();
            _cancellationToken?.Dispose();
            _cancellationToken = null;

            // Set the connected device.
            ConnectedDevice = e.Device;
            // Read back by ConnectToLastDevice on later runs.
            Preferences.Set("LastHeartRateBeltId", e.Device.Id.ToString());
            // Swap so only the disconnect handler is attached while a device is connected.
            _adapter.DeviceConnected -= Adapter_DeviceConnected;
            _adapter.DeviceDisconnected += Adapter_DeviceDisconnected;
            // Get the selected device services, and get the first service characteristic.
            // Characteristics are what is being read by a BLE scanner.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
            {
                // The lambda runs as async void on the main thread, so every error must be caught
                // here or it escapes uncaught.
                try
                {
                    // Get the selected device services, and get the first service characteristic.Characteristics are what is being read by a BLE scanner.
                    IService Device_heart = await ConnectedDevice.GetServiceAsync(SERVICE_HEARTRATE);
                    ICharacteristic Device_heart_rate = await Device_heart.GetCharacteristicAsync(ATTRIBUTE_HEARTHRATE);
                    // Attached before updates start so the first notification is not missed.
                    Device_heart_rate.ValueUpdated += DeviceCharacteristic_ValueUpdated;
                    await Device_heart_rate.StartUpdatesAsync();
                    Devices.Clear();
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Toast(new ToastConfig(Strings.bluetooth_data_read_error));
                    DependencyService.Get<ILogging>().LogCrash(ex, "Bluetooth read device data error");
                }
            });

        }

        // Called when a characteristic has been updated.
        private void DeviceCharacteristic_ValueUpdated(object sender, CharacteristicUpdatedEventArgs e)
        {
            // This is the data that is being updated.
            var bpm = e.Characteristic.Value;
            // Stays 0 when no bytes arrive, so listeners then receive 0.
            int currentBeat = 0;
            if (bpm != null && bpm.Length > 0)

            { //If bytes are returned from the service, <-- it could be null, or empty if no service is returned
                StringBuilder builder = new StringBuilder(bpm.Length);
                // In a Heart Rate Measurement, byte 0 holds flags and byte 1 holds the rate when
                // it is sent as one byte. For bytes 0x00 0x48 the reported value is 72.
                builder.Append(String.Format("{0}", (bpm[1])));
                // Parse the HeartBeatValue return string, into an integer.
                currentBeat = int.Parse(builder.ToString());
            }
            HeartBeatValue = currentBeat;
            // Raised on every notification, even when the value has not changed.
            HearthBeatValueChanged?.Invoke(this, HeartBeatValue);
        }

        // Called when scanning has timedout.
        private void Adapter_ScanTimeoutElapsed(object sender, EventArgs e)
        {
            // Stop discovering devices.
            _adapter.DeviceDiscovered -= Adapter_DeviceDiscovered;
            _adapter.ScanTimeoutElapsed -= Adapter_ScanTimeoutElapsed;

            // Set param.
            IsScanning = false;

            // Cancel scanning.
            _cancellationToken?.Cancel();
            // Setting the token to null lets StartScanForDevices begin another scan.
            _cancellationToken?.Dispose();
            _cancellationToken = null;
        }

        // Callled when a BLE device has been found.
        private void Adapter_DeviceDiscovered(object sender, DeviceEventArgs e)
        {
            // Add all found BLE devices into the observablecollection.
            Devices.Add(e.Device);
        }

        // INotifyPropertyChanged event.
        public event PropertyChangedEventHandler PropertyChanged;

        // OnPropertyChanged notifies the event when a param has been changed.
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // Holds all found devices.
        public ObservableCollection<IDevice> Devices
        {
            get
            {
                return _devices;
            }
            set
            {
                _devices = value;
                OnPropertyChanged(nameof(Devices));
            }
        }

        // Holds the currently connected device.
        public IDevice ConnectedDevice
        {
            get
            {
                return _connectedDevice;
            }
            set
            {
                _connectedDevice = value;
                // HasDeviceConnected is derived here, so set ConnectedDevice rather than the flag.
                HasDeviceConnected = value != null;
                OnPropertyChanged(nameof(ConnectedDevice));
            }
        }

        public bool IsScanning
        {
            get
            {
                return _isScanning;
            }
            set
            {
                _isScanning = value;
                OnPropertyChanged(nameof(IsScanning));
            }
        }

        public bool HasDeviceConnected
        {
            get
            {
                return _hasDeviceConnected;
            }
            set
            {
                _hasDeviceConnected = value;
                OnPropertyChanged(nameof(HasDeviceConnected));
            }
        }

        public int HeartBeatValue
        {
            get
            {
                return _heartBeatValue;
            }
            set
            {
                _heartBeatValue = value;
                OnPropertyChanged(nameof(HeartBeatValue));
            }
        }
    }
}
