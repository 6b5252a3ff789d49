/*
 * Google sign-in contract that offers both an awaitable SignIn returning a GoogleUser and a
 * SignInResult event carrying one.
 */
using System;
using System.Threading.Tasks;
using Lannetra.Core.Models;

namespace Lannetra.Core.DependencyServices
{
    // Done here: https://devblogs.microsoft.com/xamarin/google-sign-in-xamarin-mobile/

    public interface IGoogleSignInService
    {
        event EventHandler<GoogleUser> SignInResult;
        Task<GoogleUser> SignIn();
    }
}
