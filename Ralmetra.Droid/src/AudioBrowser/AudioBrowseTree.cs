/*
 * Builds the media-browser tree shown to car and other media clients: a root with three browsable
 * tabs, and under each tab a flat list of playable publications. ViewsForParentKey picks the view
 * from the parent id. Root and ViewsForTabs first check whether the database exists, whether app
 * initialization has finished and whether a user is logged in. Depending on that they publish an
 * error event, return a single loading item, or return an empty list. Tab contents are read inside
 * a repository scope from the publication availability service and turned into MediaMetadataCompat
 * items. Each item's art is either a content-provider URI or a bundled drawable.
 */
using System;
using System.Linq;
using Android.Media.Browse;
using Android.Net;
using Android.Runtime;
using Android.Support.V4.Media;
using Ralmetra.Droid.Extensions;
using Ralmetra.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Platform;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Platform;
using Optional;
using Uri = Android.Net.Uri;

namespace Ralmetra.Droid.AudioBrowser
{
	public class AudioBrowseTree : IAudioBrowseTree
	{
		private readonly IRealmFactory _realmFactory;
		private readonly IPublicationAvailabilityService _publicationAvailabilityService;
		private readonly IDatabasePathProvider _databasePathProvider;
		private readonly IAppIniter _appIniter;
		private readonly ISettingsReader _settingsReader;

		/// <summary>
		/// Parent id of the top level; ViewsForParentKey maps it to Root.
		/// </summary>
		public const string MediaIdRoot = "__ROOT__";
		/// <summary>
		/// Each tab id serves twice: as the media id of a root item and as the parent key that
		/// ViewsForParentKey recognizes when loading that tab's contents.
		/// </summary>
		public const string RecentlyPlayedTabId = "RecentlyPlayed";
		public const string AudiobooksTabId = "Audiobooks";
		public const string TtsTabId = "TTS";

		/// <summary>
		/// Media id of the placeholder item returned while the database exists but initialization
		/// is still running.
		/// </summary>
		private const string AppLoadingId = "AppLoading";

		/// <summary>
		/// Drawable resource names that GetUriDrawable turns into android.resource URIs.
		/// </summary>
		private const string RecentlyPlayedIconName = "ic_audio_browser_recently_played";
		private const string AudiobookIconName = "ic_audio_browser_audiobook";
		private const string TtsIconName = "ic_audio_browser_tts";

		/// <summary>
		/// Upper bound on items in the downloaded audiobook and TTS tabs; the recently played tab
		/// instead passes a count of 12 to the service.
		/// </summary>
		private const int PublicationLimit = 1000;

		public AudioBrowseTree(IContainer container)
		{
			_realmFactory = container.Resolve<IRealmFactory>();
			_publicationAvailabilityService = container.Resolve<IPublicationAvailabilityService>();
			_databasePathProvider = container.Resolve<IDatabasePathProvider>();
			_appIniter = container.Resolve<IAppIniter>();
			_settingsReader = container.Resolve<ISettingsReader>();
		}

		private JavaList<MediaMetadataCompat> Root()
		{
			// The sign-in error is used when no database exists, or when initialization has
			// finished and settings say no user is logged in (&& binds tighter than ||). With a
			// database present and initialization still running, the tabs are listed and
			// ViewsForTabs shows the loading item.
			if (!_databasePathProvider.DatabaseExists(true) ||
			    _appIniter.IsAppInitialized && !_settingsReader.GetSettings<bool>(c => c.IsUserLoggedIn))
			{
				// The message goes out on the events hub as OpenMediaError, and the client gets an
				// empty root with no tabs.
				AudioMediaEvents.OpenMediaError.Publish($"{StringResources.CarPlay_SignInToUseRalmetra1} {StringResources.CarPlay_SignInToUseRalmetra2}");
				return new JavaList<MediaMetadataCompat>();
			}

			return new JavaList<MediaMetadataCompat>
			{
				new MediaMetadataCompat.Builder()
					.Id(RecentlyPlayedTabId)
					.Title(StringResources.CarRecentlyPlayed)
					.AlbumArtUri(GetUriDrawable(RecentlyPlayedIconName))
					.Flags(MediaItemFlags.Browsable)
					.Build(),

				new MediaMetadataCompat.Builder()
					.Id(AudiobooksTabId)
					.Title(StringResources.CarPlay_Audiobooks)
					.AlbumArtUri(GetUriDrawable(AudiobookIconName))
					.Flags(MediaItemFlags.Browsable)
					.Build(),

				new MediaMetadataCompat.Builder()
					.Id(TtsTabId)
					.Title(StringResources.CarPlay_TTS)
					.AlbumArtUri(GetUriDrawable(TtsIconName))
					.Flags(MediaItemFlags.Browsable)
					.Build()
			};
		}

		/// <summary>
		/// Single browsable item shown inside a tab during initialization; ViewsForParentKey does
		/// not handle its id, so browsing into it yields None.
		/// </summary>
		private static JavaList<MediaMetadataCompat> AppLoading()
		{
			return new JavaList<MediaMetadataCompat>
			{
				new MediaMetadataCompat.Builder()
					.Id(AppLoadingId)
					.Title(StringResources.CarAppLoading)
					.Flags(MediaItemFlags.Browsable)
					.Build()
			};
		}

		/// <summary>
		/// Returns None for any key that is neither the root nor one of the three tab ids, such as
		/// a publication's local id or the loading item's id.
		/// </summary>
		public Option<JavaList<MediaMetadataCompat>> ViewsForParentKey(string parentKey)
		{
			return parentKey switch
			{
				MediaIdRoot => Root()
					.Some(),
				RecentlyPlayedTabId or AudiobooksTabId or
				TtsTabId => ViewsForTabs(parentKey).Some(),
				_ => Option.None<JavaList<MediaMetadataCompat>>()
			};
		}

		private JavaList<MediaMetadataCompat> ViewsForTabs(string viewId)
		{
			// A database without finished initialization gets the loading placeholder instead of a
			// query.
			if (_databasePathProvider.DatabaseExists(true) && !_appIniter.IsAppInitialized)
				return AppLoading();
			// If initialization has not finished, no user is logged in, or the view id matches no
			// tab, control falls through to an empty list.
			if (
				_appIniter.IsAppInitialized &&
				_settingsReader.GetSettings<bool>(c => c.IsUserLoggedIn))
				switch (viewId)
				{
					case AudiobooksTabId:
						return ViewsForTab(DownloadedAudiobooks);
					case RecentlyPlayedTabId:
						return ViewsForTab(RecentlyPlayedAudiobooks);
					case TtsTabId:
						return ViewsForTab(DownloadedTts);
				}

			return new JavaList<MediaMetadataCompat>();
		}

		/// <summary>
		/// Runs the given query; an empty result is swapped for a fresh empty JavaList, and any
		/// other result is returned as is.
		/// </summary>
		private JavaList<MediaMetadataCompat> ViewsForTab(Func<JavaList<MediaMetadataCompat>> publications)
		{
			var publicationsList = publications();
			if (!publicationsList.Any())
				return new JavaList<MediaMetadataCompat>();

			return publicationsList;
		}

		private JavaList<MediaMetadataCompat> DownloadedAudiobooks()
		{
			// Downloaded audiobooks are available publications without TTS content, capped at
			// PublicationLimit; DownloadedTts runs the same query with the filter inverted.
			return _realmFactory.UseRepository((IPublicationRepository repo) =>
				ViewsForAudiobooks(_publicationAvailabilityService.AvailablePublicationsForPlayback(repo)
					.Where(p => !p.HasTtsContent).Take(PublicationLimit).ToList()));
		}

		private JavaList<MediaMetadataCompat> RecentlyPlayedAudiobooks()
		{
			// Passes 12 as the count of recently used publications with audio, then sorts them by
			// LastAccess, newest first.
			return _realmFactory.UseRepository((IPublicationRepository repo) =>
				ViewsForAudiobooks(_publicationAvailabilityService.RecentlyUsedWithAudioContent(repo, 12)
					.OrderByDescending(p => p.LastAccess).ToList()));
		}

		private JavaList<MediaMetadataCompat> DownloadedTts()
		{
			return _realmFactory.UseRepository((IPublicationRepository repo) =>
				ViewsForAudiobooks(_publicationAvailabilityService.AvailablePublicationsForPlayback(repo)
					.Where(p => p.HasTtsContent).Take(PublicationLimit).ToList()));
		}

		/// <summary>
		/// Each publication becomes a playable item keyed by LocalId; a null author becomes an
		/// empty artist string.
		/// </summary>
		private static JavaList<MediaMetadataCompat> ViewsForAudiobooks(System.Collections.Generic.IEnumerable<IPublication> publications)
		{
			var list = new JavaList<MediaMetadataCompat>();
			foreach (var publication in publications)
			{
				list.Add(new MediaMetadataCompat.Builder()
					.Id(publication.LocalId)
					.Title(publication.Title)
					.Artist(publication.Author.SomeNotNull().ValueOr(string.Empty))
					.AlbumArtUri(GetCoverUri(publication))
					.Flags(MediaItemFlags.Playable)
					.Build());
			}

			return list;
		}

		private static Uri GetCoverUri(IPublication publication)
		{
			// A cover path equal to the placeholder source means there is no cover file, so the
			// bundled placeholder drawable is used.
			var localCoverPath = publication.GetAudioPublicationCoverPath();
			if (localCoverPath == Consts.PlaceholderSource)
				return GetPlaceholderUri();

			var uri = new Uri.Builder()
				.Scheme("content")?
				.Authority("ralmetra.android.main.AlbumArtContentProvider")?
				.AppendPath(localCoverPath)?
				.Build();

			return uri.SomeNotNull().ValueOr(GetPlaceholderUri);
		}

		private static Uri GetPlaceholderUri()
		{
			return GetUriDrawable(Consts.PlaceholderSource);
		}

		private static Uri GetUriDrawable(string name)
		{
			return Uri.Parse(
				"android.resource://" +
				global::Android.App.Application.Context.PackageName + "/drawable/" + name);
		}
	}
}
