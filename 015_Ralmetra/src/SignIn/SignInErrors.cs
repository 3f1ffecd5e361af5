using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync.Errors;
using static Ralmetra.Mobile.Sync.Errors.SingInError;

namespace Ralmetra.SignIn;

/// <summary>
/// The text the sign-in forms show for a failed sign-in or registration.
/// </summary>
public static class SignInErrors
{
    public static string ToErrorText(this SingInError error) => error.ErrorCode switch
    {
        SingInErrorCode.NoNetworkAvailable => StringResources.err_network,
        SingInErrorCode.AlreadyInProgress => StringResources.LoginInProgress,
        SingInErrorCode.IncorrectCountryConfig => StringResources.CountryChangeResolveCommonError,
        // The resolver and the core service refuse unknown accounts and wrong passwords alike.
        _ => StringResources.LoginInvalidErrorOrPassword
    };
}
