/*
 * Declares queuing a cover image URL for download to a destination file, checking whether a URL is
 * already queued, and observing finished downloads.
 */
using System;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.Common.Settings;

namespace Ralmetra.Mobile.Common.Download
{
	public interface ICoverFileDownloadService
	{
        void Enqueue(string sourceUrl, string destinationFile);

        bool HasUrlInQueue(string url);

        IObservable<CoverFileDownloadItem> ObserveCoverDownloaded(); 
    }
}
