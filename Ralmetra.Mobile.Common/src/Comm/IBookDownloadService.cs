/*
 * Declares a single call that requests download of a book version by id.
 */
namespace Ralmetra.Mobile.Common.Comm
{
    public interface IBookDownloadService
    {
        void RequestBookDownload(long versionId);
    }
}
