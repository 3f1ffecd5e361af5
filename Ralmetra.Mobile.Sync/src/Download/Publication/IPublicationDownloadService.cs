/*
 * Requests, cancels and stops publication downloads. CanDownloadUnlimited takes an optional
 * library-unlimited flag and returns a block flag paired with an optional error message.
 */
using Optional;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Sync.Errors;

namespace Ralmetra.Mobile.Sync.Download.Publication;

public interface IPublicationDownloadService : IReactiveDownloadService<PublicationDownloadError, PublicationDownloadItem>
{
    void RequestDownload(IPublication publication);

    void CancelDownload(IPublication publication);

    System.Threading.Tasks.Task StopDownload();

    (bool blockDownload, Option<string> errorMessage) CanDownloadUnlimited(Option<bool> isLibraryUnlimited);
}
