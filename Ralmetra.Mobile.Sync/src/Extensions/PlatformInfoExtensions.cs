/*
 * Converts an IPlatformInfo into a MobileOperatingSystem value, using the OS type first and, for
 * Android only, the e-ink and Google Play flags.
 */
using Ralmetra.Api.Auth.Model.Enums;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;

namespace Ralmetra.Mobile.Sync.Extensions;

public static class PlatformInfoExtensions
{
    public static MobileOperatingSystem ToMobileOperatingSystem(this IPlatformInfo platformInfo)
    {
        if (platformInfo is null)
        {
            throw new ArgumentNullException(nameof(platformInfo));
        }

        switch (platformInfo.Os)
        {
            case OsType.iOS:
                return MobileOperatingSystem.Ios;
            case OsType.Android:
                // The e-ink check comes first, so an e-ink device gets that value whatever its
                // distribution channel.
                if (platformInfo.IsSupportedEink)
                {
                    return MobileOperatingSystem.AndroidEink;
                }

                // A non-e-ink Android device maps to AndroidGooglePlay when distributed through
                // Google Play, and to plain Android otherwise.
                return platformInfo.IsGooglePlayDistribution
                    ? MobileOperatingSystem.AndroidGooglePlay
                    : MobileOperatingSystem.Android;
            default:
                // Any OS type other than iOS or Android throws instead of falling back to a
                // default value.
                throw new ArgumentOutOfRangeException(nameof(platformInfo.Os), platformInfo.Os, "Not supported os type");
        }
    }
}
