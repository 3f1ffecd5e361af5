/*
 * Declares an ebook download by local id whose stream yields Unit or a ViewerDownloadError.
 */
using System;
using System.Reactive;
using Optional;

namespace Ralmetra.Viewer
{
    public enum ViewerDownloadErrorCode
    {
        RequireNetworkPermission,
        DownloadFailed
    }

    public interface IViewerDownloadService
    {
        IObservable<Option<Unit, ViewerDownloadError>> DownloadEbook(Guid localId);
    }
}
