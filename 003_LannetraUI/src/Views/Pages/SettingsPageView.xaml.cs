/*
 * Code-behind for the settings page that turns taps in the XAML into actions. Most handlers cast
 * BindingContext to SettingsPageViewModel and either run one of its commands with a null parameter
 * or flip one of its boolean settings. The others open fixed web pages in the system browser or
 * start a support email, and these do not touch the view model. Handlers that cast need
 * BindingContext to be a SettingsPageViewModel before any tap, or the cast throws.
 */
using System;
using Lannetra.Core.ViewModels.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lannetra.UI.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPageView : ContentPage
    {
        public SettingsPageView()
        {
            // Loads the compiled XAML and connects the tap handlers below; without it the page has
            // no controls to raise taps.
            InitializeComponent();
        }

        void FormysitAtWork_Tapped(object sender, EventArgs e)
        {
            ((SettingsPageViewModel)BindingContext).LannetraAtWorkCmd.Execute(null);
        }

        void Logout_Tapped(object sender, EventArgs e)
        {
            ((SettingsPageViewModel)BindingContext).LogoutCmd.Execute(null);
        }

        void SpeedSmooth_Tapped(object sender, EventArgs e)
        {
            ((SettingsPageViewModel)BindingContext).SelectSmoothSpeedTimeCmd.Execute(null);
        }

        void GpsRate_Tapped(object sender, EventArgs e)
        {
            ((SettingsPageViewModel)BindingContext).SelectGpsRateCmd.Execute(null);
        }

        /// <summary>
        /// Runs the command with no argument, so choosing a device is left entirely to the view
        /// model.
        /// </summary>
        void BluetoothDevice_Tapped(object sender, EventArgs e)
        {
            ((SettingsPageViewModel)BindingContext).SelectBluetoothDeviceCmd.Execute(null);
        }

        void Terms_Tapped(object sender, EventArgs e)
        {
            // The task is not awaited, so the handler returns before the browser has opened.
            Browser.OpenAsync("https://www.fitapp.example/legal/conditions");
        }

        void PrivacyPolicy_Tapped(object sender, EventArgs e)
        {
            Browser.OpenAsync("https://www.fitapp.example/legal/privacypolicy");
        }

        void Faq_Tapped(object sender, EventArgs e)
        {
            Browser.OpenAsync("http://blog.fitapp.example/faq/");
        }

        void Support_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The subject is the localized problem text, then " - ", then the current user's
                // last name and first name. A missing current user throws here, and the catch
                // below absorbs it.
                var message = new EmailMessage
                {
                    To = new System.Collections.Generic.List<string> { "support@fitapp.example" },
                    Subject = Core.Resources.Strings.technical_problem + " - " + Core.Helpers.Context.Instance.CurrentUser.LastName + " " + Core.Helpers.Context.Instance.CurrentUser.FirstName,
                    Body = Core.Resources.Strings.support_writeProblem + Environment.NewLine,
                    BodyFormat = EmailBodyFormat.PlainText
                };

                // Not awaited, so only exceptions thrown before the task is returned reach the
                // catch.
                Email.ComposeAsync(message);
            }
            catch (Exception)
            { 
            }
        }

        void Subscription_Tapped(object sender, EventArgs e)
        {
            ((SettingsPageViewModel)BindingContext).SelectSubscriptionCmd.Execute(null);
        }

        void Profile_Tapped(object sender, EventArgs e)
        {
            ((SettingsPageViewModel)BindingContext).ShowProfileCmd.Execute(null);
        }

        void VoiceNotification_Tapped(object sender, EventArgs e)
        {
            ((SettingsPageViewModel)BindingContext).GoToVoiceNotificationCmd.Execute(null);
        }

        /// <summary>
        /// Reads the current value and writes its negation, so each tap reverses the setting; for
        /// example, true becomes false.
        /// </summary>
        void HasCountdown_Tapped(object sender, EventArgs e)
        {
            ((SettingsPageViewModel)BindingContext).HasCountdown = !((SettingsPageViewModel)BindingContext).HasCountdown;
        }

        /// <summary>
        /// Same toggle pattern, applied to HasLock.
        /// </summary>
        void HasLock_Tapped(object sender, EventArgs e)
        {
            ((SettingsPageViewModel)BindingContext).HasLock = !((SettingsPageViewModel)BindingContext).HasLock;
        }

        /// <summary>
        /// Same toggle pattern, applied to HasVoiceCoach.
        /// </summary>
        void HasVoiceCoach_Tapped(object sender, EventArgs e)
        {
            ((SettingsPageViewModel)BindingContext).HasVoiceCoach = !((SettingsPageViewModel)BindingContext).HasVoiceCoach;
        }

        void ThridPartyApps_Tapped(object sender, EventArgs e)
        {
            ((SettingsPageViewModel)BindingContext).ThridPartyAppsCmd.Execute(null);
        }

        /// <summary>
        /// Like the other command handlers, this ignores sender and event arguments.
        /// </summary>
        void CodeAdvantages_Tapped(object sender, EventArgs e)
        {
            ((SettingsPageViewModel)BindingContext).CodeAdvantagesCmd.Execute(null);
        }
    }
}
