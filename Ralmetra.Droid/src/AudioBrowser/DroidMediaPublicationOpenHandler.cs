/*
 * Starts playback of a publication chosen from the car media browser. It logs an analytics event
 * and stops audio downloads for other publications. When the player is not already set up for this
 * publication, it also stops other playback. It then starts AudioService in the foreground with a
 * play action and the publication's local id. The returned observable emits one value at once and
 * does not wait for playback.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Android.App;
using Android.Content;
using AndroidX.Core.Content;
using Ralmetra.Car;
using Ralmetra.Droid.Player;
using Ralmetra.Extensions;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Download.Publication.Audio;
using Ralmetra.Player;
using Optional;

namespace Ralmetra.Droid.AudioBrowser
{
	public class DroidMediaPublicationOpenHandler : MediaPublicationOpenHandler
	{
		private readonly IRalmetraPlaybackService _playbackService;

		public DroidMediaPublicationOpenHandler(IContainer container) : base(container)
		{
			_playbackService = container.Resolve<IRalmetraPlaybackService>();
		}

		public override IObservable<Unit> OpenPublication(IPublication publication)
		{
			if (publication == null)
				throw new ArgumentNullException(nameof(publication));

			AnalyticsEvents.CarPublicationOpenRequested.Publish(publication.Title, publication.Author, publication.RemoteId);

			var downloadService = IoCContainer.Instance.Resolve<IAudioDownloadService>();
			downloadService.StopDownloadOtherThan(publication.LocalId);

			// When playback is already initialized with this publication, other playback is left
			// running and no CarPlaybackStarted event is raised; only the play intent is sent.
			var isInitializedPlayback = _playbackService.IsInitializedWith(publication.LocalId);
			if (!isInitializedPlayback)
			{
				_playbackService.StopOtherThan(publication.LocalId);
				CarEvents.CarPlaybackStarted.Publish();
			}

			// The service receives action_play with the local id as a string extra named
			// document_id.
			var intent = new Intent(Application.Context, typeof(AudioService));
			intent.SetAction("action_play");
			intent.PutExtra("document_id", publication.LocalId.ToString());

			// ContextCompat picks the foreground-service start on Android versions that require
			// it.
			ContextCompat.StartForegroundService(Application.Context, intent);

			return Observable.Return(Unit.Default);
		}
	}
}
