/*
 * Signs the user in with email and password, Google, Apple or Facebook, and offers links to
 * registration and a password reset web page. Each successful route ends the same way. The
 * server's access token is saved under "token" in secure storage and in the shared context. The
 * user profile is fetched and stored locally. NavToHomePage then seeds the local database and
 * replaces the stack with the home page. Google can finish either directly from SignIn or later
 * through the service's SignInResult event, which is why its handler is kept in a field.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Lannetra.Core.DependencyServices;
using Lannetra.Core.Helpers;
using Lannetra.Core.Models;
using Lannetra.Core.Models.Dto;
using Lannetra.Core.Repositories;
using Lannetra.Core.Resources;
using Lannetra.Core.Services.LocalDatabase;
using Lannetra.Core.ViewModels.Base;
using Lannetra.Core.ViewModels.Pages;
using Plugin.FacebookClient;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Modules.Auth
{
    public class SignInViewModel : BaseViewModel
    {
        readonly AuthRepository authRepository;
        readonly FitsRepository fitsRepository;

        string _emailField;
        string _passwordField;

        ICommand _signInWithGoogleCmd;
        ICommand _signInWithAppleCmd;
        ICommand _signInWithFacebookCmd;

        ICommand _signInWithEmailCmd;
        ICommand _navToRegisterCmd;

        /// <summary>
        /// One delegate instance is kept so the same object can be both added to and removed from
        /// SignInResult. A fresh lambda on each call would not match on removal, and handlers would
        /// pile up.
        /// </summary>
        readonly EventHandler<GoogleUser> _googleSignInResult;

        public SignInViewModel()
        {
            authRepository = new AuthRepository();
            fitsRepository = new FitsRepository();
            // An async lambda fits EventHandler<GoogleUser>. SignInWithGoogleResult catches its
            // own exceptions, so none escape the event handler.
            _googleSignInResult = async (s, e) => await SignInWithGoogleResult(s, e);
        }

        public ICommand SignInWithGoogleCmd => _signInWithGoogleCmd ?? (_signInWithGoogleCmd = new Command(async () => await SignInWithGoogle(), () => !IsBusy));

        public ICommand SignInWithGAppleCmd => _signInWithAppleCmd ?? (_signInWithAppleCmd = new Command(async () => await SignInWithApple(), () => !IsBusy));

        public ICommand SignInWithFacebookCmd => _signInWithFacebookCmd ?? (_signInWithFacebookCmd = new Command(async () => await SignInWithFacebook(), () => !IsBusy));

        public ICommand SignInWithEmailCmd => _signInWithEmailCmd ?? (_signInWithEmailCmd = new Command(async () => await SignInWithEmail(), () => !IsBusy));

        public ICommand NavToRegisterCmd => _navToRegisterCmd ?? (_navToRegisterCmd = new Command(async () => await NavToRegister(), () => !IsBusy));

        private async Task SignInWithGoogleResult(object sender, GoogleUser googleUser)
        {
            var googleSignService = Xamarin.Forms.DependencyService.Get<IGoogleSignInService>();
            // Removes the handler that SignInWithGoogle added, so it runs once for one sign-in.
            googleSignService.SignInResult -= _googleSignInResult;
            try
            {
                // The Google email becomes the user name and ExternalId is sent as the external
                // access token. Idiom is the two-letter UI language code, as in RegisterViewModel.
                var registerBody = new RegisterExternalDTO
                {
                    UserName = googleUser.Email, Device = Device.RuntimePlatform, Idiom = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName,
                    DeviceModel = Xamarin.Essentials.DeviceInfo.Model, OSVersion = Xamarin.Essentials.DeviceInfo.VersionString,
                    AppVersion = Xamarin.Essentials.VersionTracking.CurrentVersion, Provider = "Google", ExternalAccessToken = googleUser.ExternalId
                };

                var token = await authRepository.RegisterGoogle(registerBody);
                // An empty token means the server rejected the Google account; IsBusy is reset in
                // the finally below because this path can run from the event after SignInWithGoogle
                // has already returned.
                if (string.IsNullOrEmpty(token))
                {
                    UserDialogs.Instance.Alert(Strings.errorHasOccured, Strings.error);
                    return;
                }

                // The token is stored before the profile is fetched, so it stays saved even if a
                // later step throws and the catch shows an error.
                await SecureStorage.SetAsync("token", token);
                Context.Instance.UserAccessToken = token;
                Context.Instance.CurrentUser = await authRepository.GetUserInformations();
                Services.LocalFileStorage.LocalFileStorage.Instance.SaveUserProfile(Context.Instance.CurrentUser);

                await NavToHomePage();
            }
            catch (Exception)
            {
                UserDialogs.Instance.Alert(Strings.errorHasOccured, Strings.error);
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task SignInWithGoogle()
        {
            IsBusy = true;
            try
            {
                var googleSignInService = Xamarin.Forms.DependencyService.Get<IGoogleSignInService>();
                // The handler an earlier attempt added goes, so this sign-in is not handled twice.
                googleSignInService.SignInResult -= _googleSignInResult;
                var user = await googleSignInService.SignIn();

                // A user returned right away is handled directly. A null user means the result is
                // not ready yet, so the handler is attached to receive it through SignInResult.
                if(user != null)
                {
                    await SignInWithGoogleResult(null, user);
                }
                else
                {
                    googleSignInService.SignInResult += _googleSignInResult;
                }
            }
            catch (Exception)
            {
                UserDialogs.Instance.Alert(Strings.errorHasOccured, Strings.error);
            }
            finally
            {
                // IsBusy is cleared here even when the result will arrive later through the event;
                // SignInWithGoogleResult clears it again when it runs.
                IsBusy = false;
            }
        }

        async Task SignInWithApple()
        {
            IsBusy = true;
            try
            {
                var account = await DependencyService.Get<ISignInWithAppleService>().SignInAsync();
                // A null account means Apple sign-in produced nothing. The user sees an error and
                // no request is sent to the server.
                if(account == null)
                {
                    UserDialogs.Instance.Alert(new AlertConfig
                    {
                        Title = Strings.error,
                        Message = Strings.errorHasOccured,
                        OkText = Strings.okText
                    });
                    return;
                }

                string token = await authRepository.RegisterExternalApple(account);
                // An empty token means the server did not accept the Apple account; the flow stops
                // after an alert.
                if(string.IsNullOrEmpty(token))
                {
                    UserDialogs.Instance.Alert(Strings.error, Strings.error);
                    return;
                }

                await SecureStorage.SetAsync("token", token);
                Context.Instance.UserAccessToken = token;

                Context.Instance.CurrentUser = await authRepository.GetUserInformations();
                Services.LocalFileStorage.LocalFileStorage.Instance.SaveUserProfile(Context.Instance.CurrentUser);

                await NavToHomePage();
            }
            catch (Exception)
            {
                UserDialogs.Instance.Alert(Strings.errorHasOccured, Strings.error);
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task SignInWithFacebook()
        {
            IsBusy = true;
            try
            {
                // Any earlier Facebook session is logged out before login is asked for again with
                // only the email read permission.
                CrossFacebookClient.Current.Logout();
                var permissions = new[] { "email" };
                var fbLoginResponse = await CrossFacebookClient.Current.LoginAsync(permissions, FacebookPermissionType.Read);

                // A cancelled or failed Facebook login returns without an alert; only the finally
                // runs and resets IsBusy.
                if(fbLoginResponse.Status != FacebookActionStatus.Completed)
                {
                    return;
                }

                var userDataResponse = await CrossFacebookClient.Current.RequestUserDataAsync(new string[] { "email" }, new string[] { "email" }, FacebookPermissionType.Read);
                if(userDataResponse.Status != FacebookActionStatus.Completed)
                {
                    return;
                }

                // The user data arrives as JSON text. SelectToken yields null when there is no
                // email field, so facebookEmail can be null.
                var jResponse = Newtonsoft.Json.Linq.JObject.Parse(userDataResponse.Data);
                string facebookEmail = jResponse.SelectToken("email")?.ToString();

                // First tries to log in an existing account with the Facebook token. An empty
                // result leads to registering a new account with the same token, and the token
                // from that registration is used instead.
                var facebookLoginToken = await authRepository.LoginExternal("Facebook", CrossFacebookClient.Current.ActiveToken);

                if(string.IsNullOrEmpty(facebookLoginToken))
                {
                    // Unlike the Google and email flows, Idiom here is DeviceInfo.Idiom as text,
                    // such as "Phone", rather than a language code.
                    var registerBody = new RegisterExternalDTO
                    {
                        UserName = facebookEmail, Device = Device.RuntimePlatform, Idiom = DeviceInfo.Idiom.ToString(), DeviceModel = DeviceInfo.Model,
                        OSVersion = DeviceInfo.VersionString, AppVersion = VersionTracking.CurrentVersion, Provider = "Facebook", ExternalAccessToken = CrossFacebookClient.Current.ActiveToken
                    };
                    facebookLoginToken = await authRepository.RegisterExternal(registerBody);

                    if(string.IsNullOrEmpty(facebookLoginToken))
                    {
                        UserDialogs.Instance.Alert(Strings.errorHasOccured, Strings.error);
                        return;
                    }
                }

                await SecureStorage.SetAsync("token", facebookLoginToken);
                Context.Instance.UserAccessToken = facebookLoginToken;

                Context.Instance.CurrentUser = await authRepository.GetUserInformations();
                Services.LocalFileStorage.LocalFileStorage.Instance.SaveUserProfile(Context.Instance.CurrentUser);
                await NavToHomePage();
            }
            catch (Exception)
            {
                UserDialogs.Instance.Alert(Strings.errorHasOccured, Strings.error);
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task SignInWithEmail()
        {
            IsBusy = true;
            UserDialogs.Instance.ShowLoading(Strings.please_wait);
            try
            {
                string token = await authRepository.SignInAsync(EmailField, PasswordField);
                // The context token is set before it is checked, so a failed sign-in leaves it
                // null or empty.
                Context.Instance.UserAccessToken = token;

                if(!string.IsNullOrEmpty(token))
                {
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
            }
            catch (Exception)
            {
                UserDialogs.Instance.Alert(Strings.errorHasOccured, Strings.error);
            }
            finally
            {
                // HideLoading runs again here to cover the exception path, where neither branch
                // above has hidden the dialog.
                UserDialogs.Instance.HideLoading();
                IsBusy = false;
            }
        }

        async Task NavToRegister()
        {
            IsBusy = true;
            await NavigationService.NavigateToAsync<RegisterViewModel>();
            IsBusy = false;
        }

        /// <summary>
        /// Opens the password reset page in the system browser through Xamarin.Essentials.
        /// </summary>
        void PerformForgotPasswordCmd()
        {
            Browser.OpenAsync("https://www.fitapp.example/user/account/authenticate?showdiv=forgot-password");
        }

        async Task NavToHomePage()
        {
            // Does the same seeding as RegisterViewModel.NavToHomePage. Ranks are loaded only when
            // absent and both distributions are loaded every time, all off the UI thread and
            // before navigating.
            await Task.Run(async () =>
            {
                var database = await LocalDatabase.Instance;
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
            // Clearing the back stack after home is shown keeps Back from returning to the sign-in
            // page.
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

        ICommand forgotPasswordCmd;
        /// <summary>
        /// This command is created without a CanExecute, so unlike the others it stays enabled
        /// while IsBusy is set.
        /// </summary>
        public ICommand ForgotPasswordCmd => forgotPasswordCmd ?? (forgotPasswordCmd = new Command(PerformForgotPasswordCmd));
    }
}
