/*
 * Turns a SwitchToPlayerError value into a localized title and message pair for display, throwing
 * for any value it has no text for.
 */
using System;
using Ralmetra.Mobile.Localization;
using Ralmetra.Viewer;

namespace Ralmetra.Extensions;

public static class SwitchToPlayerErrorExtensions
{
    /// <summary>
    /// Returns a named tuple so callers can read Title and Message by name; both strings are read
    /// from StringResources each time the method runs.
    /// </summary>
    public static (string Title, string Message) ToErrorMessage(
        this SwitchToPlayerError switchToPlayerError)
    {
        switch (switchToPlayerError)
        {
            case SwitchToPlayerError.BookLicenseExpired:
                return (StringResources.UnableToOpen, StringResources.BookLicenseExpiredOpeningIsImpossible);
            case SwitchToPlayerError.BookLicenseNotAvailableForDownload:
                return (StringResources.UnableToDownloadPublication, StringResources.BookLicenseExpiredDownloadImpossible);
            case SwitchToPlayerError.CannotAccessInCurrentSubscription:
                return (StringResources.CannotOpenEbookFormat, StringResources.CannotAccessUnlimitedPublicationInCurrentSubscription);
            // Shares its title with CannotAccessInCurrentSubscription; only the message tells the
            // two cases apart.
            case SwitchToPlayerError.UnlimitedAccessError:
                return (StringResources.CannotOpenEbookFormat, StringResources.err_unlimited_access);
            case SwitchToPlayerError.AudiobookInTrash:
                return (StringResources.RestoreFromTrashDialogTitle, StringResources.RestoreAudiobookFromTrash);
            default:
                // Any value without a case above ends here, including integers cast to the enum,
                // so each new SwitchToPlayerError member needs its own case.
                throw new ArgumentOutOfRangeException(nameof(switchToPlayerError), switchToPlayerError, "Unsupported error type");
        }
    }
}
