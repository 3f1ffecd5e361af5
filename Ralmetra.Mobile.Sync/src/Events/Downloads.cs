/*
 * Event types published through EventsHub. Each has a private constructor, so its static Publish
 * is the only way to raise one: it wraps the payload in a new instance and passes it to
 * EventsHub.Publish. TempFileDownloaded rejects a null response with ArgumentNullException, while
 * CoverDownloaded accepts null.
 */
using System;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Sync.Download.Cover;
using Ralmetra.Mobile.Sync.Download.Temp;

namespace Ralmetra.Mobile.Sync.Events;

public static class Downloads
{
    public class CoverDownloaded
    {
        private CoverDownloaded(CoverDownloadItem downloadItem)
        {
            DownloadItem = downloadItem;
        }

        public CoverDownloadItem DownloadItem { get; }

        public static void Publish(CoverDownloadItem downloadItem)
        {
            EventsHub.Publish(new CoverDownloaded(downloadItem));
        }
    }

    public class TempFileDownloaded
    {
        private TempFileDownloaded(TempFileResponse response)
        {
            Response = response ?? throw new ArgumentNullException(nameof(response));
        }

        public TempFileResponse Response { get; }

        public static void Publish(TempFileResponse response)
        {
            EventsHub.Publish(new TempFileDownloaded(response));
        }
    }
}
