/*
 * View model for a Bluetooth LE page that scans for, connects to and disconnects devices through
 * the shared BluetoothService singleton. Each command is created on first access and cached, so
 * later reads return the same instance; the constructor and the IsSearching setter rely on this
 * when they cast ScanForDevicesCmd to Command to call ChangeCanExecute. A scan starts only after
 * Bluetooth is on and location permission is granted. Connect and disconnect pass straight to the
 * service. The constructor listens for HasDeviceConnected changes on the service and refreshes the
 * scan command on the main thread.
 */
using Acr.UserDialogs;
using Lannetra.Core.Resources;
using Lannetra.Core.Services;
using Lannetra.Core.ViewModels.Base;
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Pages
{
    /// <summary>
    ///     BluetoothPageViewModel
    /// </summary>
    public class BluetoothPageViewModel : BaseViewModel
    {
        #region Fields

        private bool _isSearching;

        #endregion

        #region Commands

        private ICommand scanForDevicesCmd;
        private ICommand connectToDeviceCmd;
        private ICommand disconnectDeviceCmd;

        public ICommand ScanForDevicesCmd
        {
            get
            {
                // The lambda starts the asynchronous scan and does not await the returned task, so
                // the command returns before the checks and the scan finish.
                return scanForDevicesCmd ?? (scanForDevicesCmd = new Command(() => PerformScanForDevices()));
            }
        }

        public ICommand ConnectToDeviceCmd
        {
            get
            {
                // The command parameter must be an IDevice, for example the device item bound in
                // the page, which is handed unchanged to the service.
                return connectToDeviceCmd ?? (connectToDeviceCmd = new Command<IDevice>(PerformConnectToDevice));
            }
        }

        public ICommand DisconnectDeviceCdm
        {
            get
            {
                return disconnectDeviceCmd ?? (disconnectDeviceCmd = new Command(PerformDisconnectDevice));
            }
        }

        #endregion

        #region Constructors

        public BluetoothPageViewModel()
        {
            // The handler runs on whichever thread raises the service event, so the command
            // refresh below is marshalled to the main thread.
            BluetoothService.Instance.PropertyChanged += (object sender, PropertyChangedEventArgs e) =>
            {
                if (e.PropertyName == nameof(BluetoothService.Instance.HasDeviceConnected))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        ((Command)ScanForDevicesCmd).ChangeCanExecute();
                    });
                }
            };
        }

        #endregion

        #region Private Methods

        private async Task PerformScanForDevices()
        {
            // The adapter check comes first, so no permission prompt appears while Bluetooth is
            // off; the alert names Bluetooth as the missing requirement.
            if (!CrossBluetoothLE.Current.IsOn)
            {
                UserDialogs.Instance.Alert(new AlertConfig
                {
                    Title = Strings.error,
                    Message = string.Format(Strings.missing_permission, "Bluetooth"),
                    OkText = Strings.okText
                });
                return;
            }

            // Checks location-when-in-use permission and asks for it if needed; any status other
            // than Granted stops the scan with an alert naming Localisation.
            var permissionStatus = await PermissionService.CheckAndRequestAsync<Permissions.LocationWhenInUse>();

            if (permissionStatus != PermissionStatus.Granted)
            {
                UserDialogs.Instance.Alert(new AlertConfig
                {
                    Title = Strings.error,
                    Message = string.Format(Strings.missing_permission, "Localisation"),
                    OkText = Strings.okText
                });
                return;
            }

            // IsSearching is set only after the scan is started, and its setter refreshes the scan
            // command and notifies bindings.
            BluetoothService.Instance.StartScanForDevices();
            IsSearching = true;
        }

        private void PerformConnectToDevice(IDevice device)
        {
            BluetoothService.Instance.ConnectToDevice(device);
        }

        private void PerformDisconnectDevice()
        {
            BluetoothService.Instance.DisconnectDevice();
        }

        #endregion

        #region Getters / Setters

        public bool IsSearching
        {
            get
            {
                return _isSearching;
            }
            set
            {
                // The command refresh and the notification run on every set, even when the value
                // is unchanged.
                _isSearching = value;
                ((Command)ScanForDevicesCmd).ChangeCanExecute();
                OnPropertyChanged();
            }
        }

        #endregion
    }
}
