using Android.App;
using Android.Gms.Auth.Api.SignIn;
using Lannetra.Core.DependencyServices;
using Lannetra.Droid.DependencyServices;
using Xamarin.Forms;

[assembly: Dependency(typeof(GoogleClientManager))]
namespace Lannetra.Droid.DependencyServices
{
    /// <summary>
    /// The Google account session of the app: logging out signs the Google account out, so the next Google
    /// sign-in shows the account choice again.
    /// </summary>
    public class GoogleClientManager : IGoogleClientManager
    {
        public static Activity CurrentActivity { get; set; }

        public void Logout()
        {
            GoogleSignIn.GetClient(CurrentActivity, GoogleSignInOptions.DefaultSignIn).SignOutAsync();
        }
    }
}
