/*
 * States returned by an Apple credential check; Authorized is the zero default.
 */
namespace Lannetra.Core.Models
{
    public enum AppleSignInCredentialState
    {
        Authorized,
        Revoked,
        NotFound,
        Unknown
    }
}
