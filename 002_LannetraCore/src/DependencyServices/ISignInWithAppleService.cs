/*
 * Sign in with Apple contract with an availability flag, a credential-state lookup by user id, and
 * an asynchronous sign-in that returns an AppleAccount.
 */
using System.Threading.Tasks;
using Lannetra.Core.Models;

namespace Lannetra.Core.DependencyServices
{
    public interface ISignInWithAppleService
    {
        bool IsAvailable { get; }

        Task<AppleSignInCredentialState> GetCredentialStateAsync(string userId);

        Task<AppleAccount> SignInAsync();
    }
}
