/*
 * Passes a book download request for a version id to BookDownloadService, together with the
 * Android application-wide context.
 */
using Android.App;
using Android.Content;
using Ralmetra.Mobile.Common.Comm;
using Ralmetra.Services;
using Application = global::Android.App.Application;

namespace Ralmetra.AudioServices
{
    public class AndroidBookDownloadService : IBookDownloadService
    {
        public void RequestBookDownload(long versionId)
        {
            BookDownloadService.DownloadBook(Application.Context, versionId);
        }
    }
}
