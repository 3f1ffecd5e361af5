/*
 * Turns app, sign-in and data changes into reload requests for the media browser on the events
 * hub. If no database exists yet, Init defers the database subscriptions until the first
 * app-initialized event. Last-read changes reload the recently played tab, and throttled miniature
 * cover downloads reload all tabs. Sign-in, log-out and initialization reload everything, and
 * sign-in also clears the playback state.
 */
using System;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Download.Cover;

namespace Ralmetra.Droid.AudioBrowser
{
	public class AudioBrowserEventsManager : Car.CarEventsManager
	{
		private static readonly TimeSpan CoverRefreshDelay = TimeSpan.FromSeconds(15);

		public override void Init()
		{
			base.Init();

			if (IoCContainer.Instance.Resolve<Mobile.Common.Platform.IDatabasePathProvider>().DatabaseExists(true))
				InitDbSubscriptions();
			else
				_appInitializedSubscription.Disposable = EventsHub.EventsStream<Events.AppEvents.AppInitialized>()
					.Take(1)
					.ObserveOnUI()
					.Subscribe(_ => { InitDbSubscriptions(); });
		}

		private void InitDbSubscriptions()
		{
			IoCContainer.Instance
				.ResolveWithRealm<IPublicationReactiveRepository>(RealmHolder.Instance)
				.ObserveLastReadAudioPublications(OnLastReadChanged)
				.DisposeWith(Subscriptions);

			var coverDownloadService = IoCContainer.Instance.Resolve<ICoverDownloadService>();
			// Throttle publishes once after 15 seconds without further miniature downloads, so a
			// burst of cover downloads gives a single AllTabs reload.
			coverDownloadService.CoverDownloadedStream
				.Where(item => item.IsMiniature)
				.Select(_ => System.Reactive.Unit.Default)
				.Throttle(CoverRefreshDelay)
				.Subscribe(_ => HandleCoverDownloaded())
				.DisposeWith(Subscriptions);
		}

		private void OnLastReadChanged()
		{
			this.LogDebug("OnLastReadChanged");

			EventsHub.Publish(AudioBrowserEvents.ReloadAudioBrowserView.RecentlyPlayed);
		}

		private void HandleCoverDownloaded()
		{
			this.LogDebug("HandleCoverDownloaded");

			EventsHub.Publish(AudioBrowserEvents.ReloadAudioBrowserView.AllTabs);
		}

		protected override void HandleSignIn()
		{
			EventsHub.Publish(AudioBrowserEvents.ReloadAudioBrowserView.All);
			AudioMediaEvents.ClearPlaybackState.Publish();
		}

		protected override void HandleLogOut()
		{
			EventsHub.Publish(AudioBrowserEvents.ReloadAudioBrowserView.All);
		}

		protected override void HandleAppInitialized()
		{
			EventsHub.Publish(AudioBrowserEvents.ReloadAudioBrowserView.All);
		}

		public override void Dispose()
		{
			base.Dispose();
			// The deferred initialization subscription is not added to Subscriptions, so it is
			// disposed separately here.
			_appInitializedSubscription.Dispose();
		}

		private readonly System.Reactive.Disposables.SerialDisposable _appInitializedSubscription = new();
	}
}
