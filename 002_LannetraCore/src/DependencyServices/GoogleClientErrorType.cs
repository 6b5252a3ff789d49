/*
 * Kinds of Google sign-in failure. Values are implicit, so SignInUnknownError is 0 and is also the
 * default of an unset field.
 */
namespace Lannetra.Core.DependencyServices
{
	public enum GoogleClientErrorType
	{
		SignInUnknownError,
		SignInKeychainError,
		NoSignInHandlersInstalledError,
		SignInHasNoAuthInKeychainError,
		SignInCanceledError,
		SignInDefaultError,
		SignInApiNotConnectedError,
		SignInInvalidAccountError,
		SignInNetworkError,
		SignInInternalError,
		SignInRequiredError,
		SignInFailedError
	}
}
