using System;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Car;

public static class CarPublicationStatusExtensions
{
    /// <summary>
    /// The text a car shows when a publication cannot be opened there.
    /// </summary>
    public static string ToErrorMessage(this CarPublicationStatus status)
    {
        switch (status)
        {
            case CarPublicationStatus.UnlimitedNeedSync:
                return StringResources.err_unlimited_need_sync;
            case CarPublicationStatus.UnlimitedCannotRead:
                return StringResources.err_unlimited_access;
            case CarPublicationStatus.UnlimitedCannotPlay:
                return StringResources.CannotAccessUnlimitedPublicationInCurrentSubscription;
            case CarPublicationStatus.AudioContentNotDownloaded:
                return StringResources.CarPlay_CantPlay;
            case CarPublicationStatus.BookLicenseNotAvailableForDownload:
                return StringResources.BookLicenseExpiredDownloadImpossible;
            case CarPublicationStatus.BookLicenseIsExpired:
                return StringResources.BookLicenseExpiredOpeningIsImpossible;
            default:
                throw new ArgumentOutOfRangeException(nameof(status), status, "No error for this status");
        }
    }
}
