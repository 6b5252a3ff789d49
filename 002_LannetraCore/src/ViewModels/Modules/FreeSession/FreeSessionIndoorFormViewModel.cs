/*
 * Collects the distance and, optionally, the maximum and average heart rate for an indoor free
 * session. It then completes the FreeSessionData received at navigation and passes it on to the
 * recap screen. Each text property parses its input into a nullable int, and an entry that fails
 * to parse leaves null. Every setter re-evaluates whether SaveDataCmd may run. InitializeAsync
 * must have stored the session data before SaveDataCmd executes, since SaveFormData writes into
 * it.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Lannetra.Core.ViewModels.Modules.Activity;
using Lannetra.Core.Models;
using Lannetra.Core.Models.SessionActivity;

namespace Lannetra.Core.ViewModels.Modules.FreeSession
{
    public class FreeSessionIndoorFormViewModel : Base.BaseViewModel
    {
        private int? _distance;
        private bool _isManualCardiacData;
        private int? _hearthRateMax;
        private int? _hearthRateAvg;
         

        private ICommand _onCardiacDataChangeCmd;
        private ICommand _saveDataCmd;



        private FreeSessionData _freeSessionData;

        /// <summary>
        /// The defaults equal the lowest values CanProcessData accepts, so switching to manual
        /// cardiac entry is valid before the user types anything.
        /// </summary>
        public FreeSessionIndoorFormViewModel()
        {
            _hearthRateMax = 120;
            _hearthRateAvg = 90;
        }

        #region commands
        public ICommand OnCardiacDataChangeCmd
        {
            // Flipping the flag goes through the IsManualCardiacData setter, which re-checks
            // whether saving is allowed.
            get => _onCardiacDataChangeCmd ?? (_onCardiacDataChangeCmd = new Command(
                () => { IsManualCardiacData = !IsManualCardiacData; }
                ));
        }

        public ICommand SaveDataCmd
        {
            // The second delegate is the CanExecute check, and it is re-read only when
            // HandleValueChange calls ChangeCanExecute.
            get => _saveDataCmd ?? (_saveDataCmd = new Command(
                async () => { await SaveFormData(); },
                () => CanProcessData()
                ));
        }

        #endregion

        #region work

        public override Task InitializeAsync(object navigationData)
        {
            // The direct cast throws if the navigation data is not a FreeSessionData.
            _freeSessionData = (FreeSessionData)navigationData;
            return base.InitializeAsync(navigationData);
        }
        async Task SaveFormData()
        {
            

            // This runs only through SaveDataCmd, whose CanExecute requires a parsed distance. The
            // entry is divided by 1000, and the average speed is that result over the duration in
            // hours: an entry of 5000 with a 30 minute duration gives 5.0 and 10.0.
            _freeSessionData.Distance = _distance.Value / 1000.0;
            _freeSessionData.SpeedAvg = _freeSessionData.Distance / _freeSessionData.Duration.TotalHours;

            await NavigationService.NavigateToAsync<FreeSessionRecapViewModel>(_freeSessionData);
        }


        /// <summary>
        /// Distance must be parsed and not negative. When manual cardiac data is on, the maximum
        /// must also lie between 120 and 210 and the average between 90 and 190, bounds included.
        /// For example, a maximum of 215 blocks saving until it is lowered or manual entry is
        /// switched off.
        /// </summary>
        private bool CanProcessData()
        {


            if (_distance.HasValue && _distance.Value >= 0)
            {
                if (IsManualCardiacData)
                {

                    if (IsManualCardiacData && _hearthRateMax.HasValue && _hearthRateMax >= 120 && _hearthRateMax <= 210 && _hearthRateAvg.HasValue && _hearthRateAvg >= 90 && _hearthRateAvg <= 190)
                    {
                        return true;
                    }
                    return false;
                }
                return true;

            }

            return false;
        }

        private void HandleValueChange()
        {
            CanProcessData();
            ((Command)SaveDataCmd).ChangeCanExecute();
        }

        #endregion

        #region Properties

        public string Distance
        {
            get
            {
                if (!_distance.HasValue) { return string.Empty; }
                return _distance.Value.ToString();
            }
            set
            {
                // An empty or non-numeric entry becomes null, which blocks saving until a number
                // is typed.
                bool parseSuccess = int.TryParse(value, out int newValue);

                _distance = parseSuccess ? newValue : (int?)null;

                HandleValueChange();

                OnPropertyChanged(nameof(Distance));
            }
        }

        public bool IsManualCardiacData
        {
            get => _isManualCardiacData;
            set
            {
                _isManualCardiacData = value;

                HandleValueChange();

                OnPropertyChanged(nameof(IsManualCardiacData));
            }
        }

        public string HearthRateMax
        {
            get
            {
                if (!_hearthRateMax.HasValue) { return string.Empty; }
                return _hearthRateMax.Value.ToString();
            }
            set
            {
                bool parseSuccess = int.TryParse(value, out int newValue);

                _hearthRateMax = parseSuccess ? newValue : (int?)null;

                HandleValueChange();

                OnPropertyChanged(nameof(HearthRateMax));
            }
        }

        public string HearthRateAvg
        {
            get
            {
                if (!_hearthRateAvg.HasValue) { return string.Empty; }
                return _hearthRateAvg.Value.ToString();
            }
            set
            {
                bool parseSuccess = int.TryParse(value, out int newValue);

                _hearthRateAvg = parseSuccess ? newValue : (int?)null;

                HandleValueChange();

                OnPropertyChanged(nameof(HearthRateAvg));
            }
        }
        #endregion
    }
}
