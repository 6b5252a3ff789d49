/*
 * Voice-notification settings page whose two sliders and three tap handlers edit the
 * SettingsVoicePageViewModel held as BindingContext. The constructor sets slider ranges and loads
 * the stored frequencies, slider changes write back as integers, and taps flip notification
 * switches.
 */
using Lannetra.Core.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Lannetra.Core.ViewModels.Pages;

namespace Lannetra.UI.Views.Pages
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class SettingsVoicePageView : ContentPage
    {
        public SettingsVoicePageView()
        {
            InitializeComponent ();

            // Maximum is raised before Minimum because Xamarin.Forms rejects a Minimum not below
            // Maximum, and the default Maximum of 1 would make Minimum 30 fail.
            this.heartRateNotificationFrequency.Maximum = 120.0;
            this.heartRateNotificationFrequency.Minimum = 30;
            this.durationNotificationFrequency.Maximum = 30;
            this.durationNotificationFrequency.Minimum = 5;

            this.heartRateNotificationFrequency.Value = (BindingContext as SettingsVoicePageViewModel).HeartRateNotificationFrequency;
            this.durationNotificationFrequency.Value = (BindingContext as SettingsVoicePageViewModel).DurationNotificationFrequency;
        }
        /// <summary>
        /// Writes the slider value back truncated to int, so 72.6 becomes 72.
        /// </summary>
        private void heartRateNotificationFrequency_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            //this kludge is necessary as Slider.Min doesn't seem to work on core binding (it works on cross platform code).
            if (e.OldValue == 0)
            {
                return;
            }
            (BindingContext as SettingsVoicePageViewModel).HeartRateNotificationFrequency = (int)e.NewValue;
        }

        private void durationNotificationFrequency_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // As in the heart-rate handler, a change from 0, such as the coercion to 5 when
            // Minimum is set, is ignored so it never replaces the stored duration frequency.
            if (e.OldValue == 0)
            {
                return;
            }
            (BindingContext as SettingsVoicePageViewModel).DurationNotificationFrequency = (int)e.NewValue;
        }

        /// <summary>
        /// Each tap inverts the matching view-model flag, so two taps restore the original setting.
        /// </summary>
        private void DistancePace_Tapped(object sender,System.EventArgs e)
        {
            (BindingContext as SettingsVoicePageViewModel).HasDistanceAndPace = !(BindingContext as SettingsVoicePageViewModel).HasDistanceAndPace;
        }

        private void HeartRate_Tapped(object sender, System.EventArgs e)
        {
            (BindingContext as SettingsVoicePageViewModel).HasHeartRate = !(BindingContext as SettingsVoicePageViewModel).HasHeartRate;
        }

        private void Duration_Tapped(object sender, System.EventArgs e)
        {
            (BindingContext as SettingsVoicePageViewModel).HasDurationNotification = !(BindingContext as SettingsVoicePageViewModel).HasDurationNotification;
        }
    }
}
