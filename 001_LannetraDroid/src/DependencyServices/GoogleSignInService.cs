using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Auth.Api.SignIn;
using Lannetra.Core.DependencyServices;
using Lannetra.Core.Models;
using Lannetra.Droid.DependencyServices;
using Xamarin.Forms;

[assembly: Dependency(typeof(GoogleSignInService))]
namespace Lannetra.Droid.DependencyServices
{
    /// <summary>
    /// Google sign-in through Google's sign-in screen, started for request 143; the activity hands its result
    /// on as the "GoogleSignIn" message. The account's id token is what the backend receives as the external
    /// access token.
    /// </summary>
    public class GoogleSignInService : IGoogleSignInService
    {
        const int GoogleSignInRequestCode = 143;
        const string ServerClientId = "YOUR_GOOGLE_SERVER_CLIENT_ID";

        TaskCompletionSource<GoogleUser> signInTask;

        public static Android.App.Activity Activity { get; set; }

        public event EventHandler<GoogleUser> SignInResult;

        /// <summary>
        /// Ends with the signed-in user once the sign-in screen answers, or null when it was cancelled or failed.
        /// </summary>
        public Task<GoogleUser> SignIn()
        {
            var options = new GoogleSignInOptions.Builder(GoogleSignInOptions.DefaultSignIn)
                .RequestIdToken(ServerClientId)
                .RequestEmail()
                .Build();
            var client = GoogleSignIn.GetClient(Activity, options);

            signInTask = new TaskCompletionSource<GoogleUser>();
            MessagingCenter.Unsubscribe<SplashScreenActivity, Intent>(this, "GoogleSignIn");
            MessagingCenter.Subscribe<SplashScreenActivity, Intent>(this, "GoogleSignIn", async (sender, data) =>
            {
                MessagingCenter.Unsubscribe<SplashScreenActivity, Intent>(this, "GoogleSignIn");
                GoogleUser user = null;
                try
                {
                    var account = await GoogleSignIn.GetSignedInAccountFromIntentAsync(data);
                    user = new GoogleUser
                    {
                        Id = account.Id,
                        ExternalId = account.IdToken,
                        Name = account.DisplayName,
                        GivenName = account.GivenName,
                        FamilyName = account.FamilyName,
                        Email = account.Email,
                        Picture = account.PhotoUrl != null ? new Uri(account.PhotoUrl.ToString()) : null
                    };
                }
                catch (Exception)
                {
                }

                if (user != null)
                    SignInResult?.Invoke(this, user);
                signInTask.TrySetResult(user);
            });
            Activity.StartActivityForResult(client.SignInIntent, GoogleSignInRequestCode);
            return signInTask.Task;
        }
    }
}
