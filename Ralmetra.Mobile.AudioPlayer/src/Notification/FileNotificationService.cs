/*
 * Fans download-related events out to an audio file notification controller and to four Rx
 * streams. Only download changes reach the controller. Out-of-space, deletion and queue-empty
 * events go solely to their own subjects. The subjects are plain Subjects, so subscribers see only
 * events raised after they subscribe, with no replay. AsObservable hides each subject, so
 * consumers can listen but cannot push events.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Core.AudioPlayer.Services.Player;
using Ralmetra.Mobile.AudioPlayer.Download;

namespace Ralmetra.Mobile.AudioPlayer.Notification
{
	public class FileNotificationService : IFileNotificationService, IFileNotificationController
	{
		private readonly IAudioFileNotificationController _audioFileNotificationController;
		private readonly ISubject<AudioFileNotification> _audioFilesDownloadNotificationSubject = new Subject<AudioFileNotification>();
		private readonly ISubject<Unit> _unsufficientDiskSpaceSubject = new Subject<Unit>();
		private readonly ISubject<AudioFileNotification> _audioFileDeleteNotificationStream = new Subject<AudioFileNotification>();
		private readonly ISubject<Unit> _queueEmptySubject = new Subject<Unit>();

		public FileNotificationService(IAudioFileNotificationController audioFileNotificationController)
		{
			_audioFileNotificationController = audioFileNotificationController;            
		}

		public IObservable<AudioFileNotification> AudioFilesDownloadNotificationStream => _audioFilesDownloadNotificationSubject.AsObservable();

	    public IObservable<AudioFileNotification> AudioFileDeleteNotificationStream => _audioFileDeleteNotificationStream.AsObservable();

	    public IObservable<Unit> UnsufficientDiskSpaceStream => _unsufficientDiskSpaceSubject.AsObservable();

		public IObservable<Unit> QueueEmptyStream => _queueEmptySubject.AsObservable();

		public void NotifyAudioFileDownloadChanges(AudioFileNotification item)
		{
			// The controller is told first, then stream subscribers; an item not yet downloaded is
			// always reported as NotReady, even at zero progress.
			_audioFileNotificationController.AudioFileChanged(item.AudioBookId, item.FileIndex,
				item.IsDownloaded
					? AudioFileChangeType.IsReady
					: AudioFileChangeType.NotReady);
			_audioFilesDownloadNotificationSubject.OnNext(item);
		}

	    /// <summary>
	    /// The snapshot copies the item's values at call time, so later changes to the item are not
	    /// seen by subscribers.
	    /// </summary>
	    public void NotifyAudioFileDownloadChanges(AudioFileDownloadItem item)
	    {
	        NotifyAudioFileDownloadChanges(new AudioFileNotification(item.AudioBookId, item.FileIndex,
	            item.DownloadProgress, item.IsDownloaded, item.IsInDownloadQueue));
	    }

        public void NotifyOutOfDiskSpace()
		{
			_unsufficientDiskSpaceSubject.OnNext(Unit.Default);
		}

	    /// <summary>
	    /// Unlike download changes, a deletion is not reported to the controller, only to
	    /// subscribers of the delete stream.
	    /// </summary>
	    public void NotifyFileWasDeleted(AudioFileNotification item)
	    {
	        _audioFileDeleteNotificationStream.OnNext(item);
	    }

		/// <summary>
		/// Carries no payload; subscribers receive only Unit.Default as a signal.
		/// </summary>
		public void NotifyQueueEmpty()
		{
			_queueEmptySubject.OnNext(Unit.Default);
		}
	}
}
