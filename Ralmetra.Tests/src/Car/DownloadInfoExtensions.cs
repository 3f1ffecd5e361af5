using Ralmetra.Mobile.Sync.Download;
using Ralmetra.Mobile.Sync.Errors;
using Optional;

namespace Ralmetra.Tests.Car
{
    /// <summary>
    /// Test data: the download service's report of an item whose download finished.
    /// </summary>
    internal static class DownloadInfoExtensions
    {
        public static DownloadInfo<TE, T> Finished<TE, T>(this T item)
            where TE : ApplicationError
            where T : DownloadItem
            => DownloadInfo<TE, T>.Finished(item.LocalId, item.Some());
    }
}
