/*
 * Creates an email account and then signs straight in with the same credentials. Register builds a
 * RegisterDTO from the three form fields plus the platform, UI language, device model, OS version
 * and app version, and sends it. On success, SignInWithEmail gets a token and stores it in secure
 * storage and the shared context, then loads and saves the user profile. NavToHomePage then seeds
 * the local database and replaces the navigation stack with the home page. The register command is
 * enabled only while not busy and after the policies box is ticked.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories;
using Lannetra.Core.Resources;
using Lannetra.Core.Services.LocalDatabase;
using Lannetra.Core.ViewModels.Base;
using Lannetra.Core.ViewModels.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Modules.Auth
{
    public class RegisterViewModel : BaseViewModel
    {
        readonly AuthRepository authRepository;

        string _emailField;
        string _passwordField;
        string _confirmPasswordField;
        bool _hasAgreeToPolicies = false;

        ICommand _registerCmd;
        ICommand _navToSignInCmd;

        public RegisterViewModel()
        {
            authRepository = new AuthRepository();
        }

        /// <summary>
        /// HasAgreeToPolicies calls ChangeCanExecute on this command in its setter, which is how
        /// ticking the policies box enables registration.
        /// </summary>
        public ICommand RegisterCmd => _registerCmd ?? (_registerCmd = new Command(async () => await Register(), () => !IsBusy && HasAgreeToPolicies));

        public ICommand NavToSignInCmd => _navToSignInCmd ?? (_navToSignInCmd = new Command(async () => await NavToSignIn(), () => !IsBusy));

        private async Task Register()
        {
            // Both commands are refreshed by hand right after IsBusy changes, so their buttons are
            // disabled for the whole request.
            IsBusy = true; ((Command)RegisterCmd).ChangeCanExecute(); ((Command)NavToSignInCmd).ChangeCanExecute();
            UserDialogs.Instance.ShowLoading(Strings.creation_pending);

            // Idiom holds the two-letter UI language code, not a device type. For example, a
            // French UI culture gives "fr".
            var register = new RegisterDTO
            {
                Email = EmailField, Password = PasswordField, ConfirmPassword = ConfirmPasswordField,
                Device = Xamarin.Forms.Device.RuntimePlatform, Idiom = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName,
                DeviceModel = Xamarin.Essentials.DeviceInfo.Model, OSVersion = Xamarin.Essentials.DeviceInfo.VersionString,
                AppVersion = Xamarin.Essentials.VersionTracking.CurrentVersion
            };

            try
            {
                // Exceptions from registration or from the sign-in that follows land in the catch,
                // which shows the exception's own message. The finally then re-enables both
                // commands and hides the loading dialog on every path.
                var result_creation = await authRepository.RegisterAsync(register);
                if(result_creation)
                {
                    await SignInWithEmail();
                }
                else
                {
                    // Here registration returned false without throwing, so the user gets the
                    // generic error alert.
                    UserDialogs.Instance.Alert(Strings.error, Strings.errorHasOccured);
                }
            }
            catch(Exception ex)
            {
                UserDialogs.Instance.Alert(ex.Message, Strings.error);
            }
            finally
            {
                IsBusy = false; ((Command)RegisterCmd).ChangeCanExecute(); ((Command)NavToSignInCmd).ChangeCanExecute();
                UserDialogs.Instance.HideLoading();
            }
        }

        async Task NavToSignIn()
        {
            IsBusy = true;
            await NavigationService.NavigateToAsync<SignInViewModel>();   
            IsBusy = false;
        }

        async Task SignInWithEmail()
        {
            IsBusy = true;
            UserDialogs.Instance.ShowLoading(Strings.please_wait);
            // Signs in with the credentials just registered. The token is written to the shared
            // context even when it is null or empty.
            string token = await authRepository.SignInAsync(EmailField, PasswordField);
            Context.Instance.UserAccessToken = token;

            if(!string.IsNullOrEmpty(token))
            {
                // Written under the same "token" key that every SignInViewModel route uses, so a
                // session is stored the same way however it started.
                await SecureStorage.SetAsync("token", token);

                Context.Instance.CurrentUser = await authRepository.GetUserInformations();
                Services.LocalFileStorage.LocalFileStorage.Instance.SaveUserProfile(Context.Instance.CurrentUser);
                UserDialogs.Instance.HideLoading();

                await NavToHomePage();
            }
            else
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Alert(new AlertConfig
                {
                    Title = Strings.error,
                    Message = "Une erreur est survenue lors de la connexion. Veuillez réessayer",
                    OkText = Strings.okText
                });
            }

            IsBusy = false;
        }

        async Task NavToHomePage()
        {
            // The database seeding runs on a thread-pool thread so it does not hold the UI thread.
            // Ranks are fetched only when the database has none, while both fit point
            // distributions are fetched and inserted on every sign-in.
            await Task.Run(async () =>
            {
                var database = await LocalDatabase.Instance;
                var fitsRepository = new FitsRepository();
                if (!await database.HasRanksLoaded())
                {
                    var ranksDtos = await fitsRepository.GetAllFitRanks();
                    await database.InsertAllRanks(ranksDtos);
                }

                var fitsDistributionDTO = await fitsRepository.GetFitsDistributionAsync();
                var fitsBonusDistibutionDTO = await fitsRepository.GetBonusFitsDistributionAsync();

                await database.InsertAllFitPointsDistribution(fitsDistributionDTO);
                await database.InsertAllBonusFitPointsDistribution(fitsBonusDistibutionDTO);

                return await Task.FromResult(true);
            });

            await NavigationService.NavigateToAsync<HomePageViewModel>();
            // The back stack is cleared after home is shown, so Back cannot return to the
            // registration or sign-in pages.
            await NavigationService.RemoveBackStackAsync();
        }

        public string EmailField
        {
            get => _emailField;
            set
            {
                _emailField = value;
            }
        }

        public string PasswordField
        {
            get => _passwordField;
            set
            {
                _passwordField = value;
            }
        }

        public string ConfirmPasswordField
        {
            get => _confirmPasswordField;
            set
            {
                _confirmPasswordField = value;
            }
        }

        /// <summary>
        /// Bound to the policies checkbox; besides notifying the view, the setter is what
        /// re-evaluates RegisterCmd.
        /// </summary>
        public bool HasAgreeToPolicies
        {
            get => _hasAgreeToPolicies;
            set
            {
                _hasAgreeToPolicies = value;
                ((Command)RegisterCmd).ChangeCanExecute();
                OnPropertyChanged(nameof(HasAgreeToPolicies));
            }
        }
    }
}
