/*
 * Reports why audio cannot play yet by publishing media-browser events. Network loss, disallowed
 * cellular downloads and an expired license become OpenMediaError messages, but only when the
 * affected file index is the current file. Chapter download start and finish publish
 * ChapterDownloadingStateChanged as true and false.
 */
using Ralmetra.Car;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Droid.AudioBrowser
{
	public class DroidAudioNotReadyService : AudioNotReadyService
	{
		public DroidAudioNotReadyService(IContainer container) : base(container)
		{
		}
		
		protected override void OnNetworkDisconnected(int fileIndex)
		{
			// Events for any other file index are ignored, and nothing is published.
			if (!CheckIsCurrentFile(fileIndex))
				return;

			AudioMediaEvents.OpenMediaError.Publish(StringResources.NetworkDisconnected);
		}

		protected override void OnDownloadOnGsmNotAllowed(int fileIndex)
		{
			if (!CheckIsCurrentFile(fileIndex))
				return;
			
			AudioMediaEvents.OpenMediaError.Publish(StringResources.CarPlay_DownloadOnGsmNotAllowed);
		}

		protected override void OnLicenseExpired(int fileIndex)
		{
			if (!CheckIsCurrentFile(fileIndex))
				return;

			AudioMediaEvents.OpenMediaError.Publish(StringResources.BookLicenseExpiredDownloadImpossible);
		}

		protected override void OnChapterDownloading()
		{
			AudioMediaEvents.ChapterDownloadingStateChanged.Publish(true);
		}

		protected override void OnDownloadFinished()
		{
			AudioMediaEvents.ChapterDownloadingStateChanged.Publish(false);
		}
	}
}
