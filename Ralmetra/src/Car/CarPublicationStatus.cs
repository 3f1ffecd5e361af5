/*
 * Result of checking a publication for opening in the car: CanBeOpened or a blocking reason.
 */
namespace Ralmetra.Car;

public enum CarPublicationStatus
{
    CanBeOpened,
    UnlimitedNeedSync,
    UnlimitedCannotRead,
    UnlimitedCannotPlay,
    AudioContentNotDownloaded,
    BookLicenseNotAvailableForDownload,
    BookLicenseIsExpired,
}
