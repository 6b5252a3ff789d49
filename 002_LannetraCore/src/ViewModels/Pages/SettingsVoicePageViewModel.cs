/*
 * Backs the voice notification settings: three switches and two frequencies. They are loaded from
 * Xamarin.Essentials Preferences when the page is built and written back under the same keys as
 * soon as each one is set.
 */
using Lannetra.Core.ViewModels.Base;
using Xamarin.Essentials;

namespace Lannetra.Core.ViewModels.Pages
{
    public class SettingsVoicePageViewModel : BaseViewModel
    {
        /// <summary>
        /// RetrieveValues fills these directly, so construction writes nothing back and raises no
        /// notifications.
        /// </summary>
        bool hasDistanceAndPace;
        bool hasHeartRate;
        bool hasDurationNotification;
        int heartRateNotificationFrequency;
        int durationNotificationFrequency;

        public SettingsVoicePageViewModel()
        {
            RetrieveValues();
        }

        public bool HasDistanceAndPace
        {
            get => hasDistanceAndPace;
            set
            {
                hasDistanceAndPace = value;
                // The literal keys in these setters must match the nameof keys read in
                // RetrieveValues, or a saved value would not be found on the next load.
                Preferences.Set("HasDistanceAndPace", hasDistanceAndPace);
                OnPropertyChanged(nameof(HasDistanceAndPace));
            }
        }

        public bool HasHeartRate
        {
            get => hasHeartRate;
            set
            {
                hasHeartRate = value;
                Preferences.Set("HasHeartRate", hasHeartRate);
                OnPropertyChanged(nameof(HasHeartRate));
            }
        }

        public bool HasDurationNotification
        {
            get => hasDurationNotification;
            set
            {
                hasDurationNotification = value;
                Preferences.Set("HasDurationNotification", hasDurationNotification);
                OnPropertyChanged(nameof(HasDurationNotification));
            }
        }

        public int HeartRateNotificationFrequency
        {
            get => heartRateNotificationFrequency;
            set
            {
                heartRateNotificationFrequency = value;
                Preferences.Set("HeartRateNotificationFrequency", heartRateNotificationFrequency);
                OnPropertyChanged(nameof(HeartRateNotificationFrequency));
            }
        }

        public int DurationNotificationFrequency
        {
            get => durationNotificationFrequency;
            set
            {
                durationNotificationFrequency = value;
                Preferences.Set("DurationNotificationFrequency", durationNotificationFrequency);
                OnPropertyChanged(nameof(DurationNotificationFrequency));
            }
        }


        /// <summary>
        /// Defaults used when a key was never set: all three switches on, a heart-rate frequency of
        /// 30 and a duration frequency of 5.
        /// </summary>
        private void RetrieveValues()
        {
            hasDistanceAndPace = Preferences.Get(nameof(SettingsVoicePageViewModel.HasDistanceAndPace), true);
            hasHeartRate = Preferences.Get(nameof(SettingsVoicePageViewModel.HasHeartRate), true);
            hasDurationNotification = Preferences.Get(nameof(SettingsVoicePageViewModel.HasDurationNotification), true);
            heartRateNotificationFrequency = Preferences.Get(nameof(SettingsVoicePageViewModel.HeartRateNotificationFrequency), 30);
            durationNotificationFrequency = Preferences.Get(nameof(SettingsVoicePageViewModel.DurationNotificationFrequency), 5);

        }
    }
}
