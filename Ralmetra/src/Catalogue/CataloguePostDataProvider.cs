/*
 * Builds the form fields posted to the catalogue sign-in page and wraps them with the sign-in URL
 * into a web-view source. CreatePostData reads the user name, password and device id through the
 * settings reader and always sets remember-me. It adds a force-logout flag whenever
 * AccountsMergedHandler.ShouldLogout is set. CreateSignInSource adds the caller's redirect flag on
 * top and reports the logout to the handler.
 */
using System.Collections.Generic;
using Ralmetra.Controls;
using Ralmetra.Extensions;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Handlers;
using Ralmetra.Mobile.Db.Settings;

namespace Ralmetra.Catalogue;

public static class CataloguePostDataProvider
{
    private const string UserNameKey = "UserName";
    private const string PasswordKey = "Password";
    private const string RememberMeKey = "RememberMe";
    private const string DeviceIdKey = "DeviceId";
    public const string ForceLogoutKey = "ForceLogout";
    public const string RedirectToCatalogueKey = "RedirectToCatalogue";
    public const string ForceUpdateKey = "ForceUpdate";
    public const string RedirectToPriceListKey = "RedirectToPriceList";
    public const string True = "true";

    public static Dictionary<string, string> CreatePostData(ISettingsReader reader)
    {
        // A missing user name or password is sent as an empty string, so the four base keys are
        // always present.
        var (userName, password, deviceId) =
            reader.GetSettings(appConfig => (appConfig.UserName, appConfig.Password, appConfig.DeviceIdOrDefault));
        var postParams = new Dictionary<string, string>
        {
            { UserNameKey, userName.ValueOr(string.Empty) },
            { PasswordKey, password.ValueOr(string.Empty) },
            { RememberMeKey, True },
            { DeviceIdKey, deviceId.ToString() }
        };
        // CreatePostData only reads this flag and never calls OnLogout, so calling it directly
        // leaves the pending logout in place.
        if (AccountsMergedHandler.ShouldLogout)
        {
            postParams.Add(ForceLogoutKey, True);
        }

        return postParams;
    }

    /// <summary>
    /// The catalogue's sign-in page (at baseUrl) with the account's data posted and the redirect
    /// the given key asks for; a forced logout is posted once.
    /// </summary>
    public static UrlHybridWebViewSource CreateSignInSource(ISettingsReader reader, string baseUrl, string redirectKey)
    {
        var postData = CreatePostData(reader);
        // The indexer is used instead of Add, so a redirectKey that matches an existing key
        // overwrites its value rather than throwing.
        postData[redirectKey] = True;
        // OnLogout is called only when the flag actually went into this request's data.
        if (postData.ContainsKey(ForceLogoutKey))
        {
            AccountsMergedHandler.OnLogout();
        }

        // The URL is baseUrl plus the login-or-redirect path, with app mode, theme and catalogue
        // parameters appended in that order.
        return new UrlHybridWebViewSource
        {
            Url = $"{baseUrl}/{UniversalAddressType.LoginOrRedirect.ToUriPart()}".WithAppendedAppMode().WithTheme().WithAppendedCatalogueParams(),
            Data = postData
        };
    }
}
