/*
 * Event payload types the audio browser code publishes on the events hub. Their constructors are
 * private, so each event can only be sent through its static Publish method.
 */
using System;
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Droid.AudioBrowser
{
	public static class AudioMediaEvents
	{
		public class OpenMediaError
		{
			private OpenMediaError(string message)
			{
				// A null message throws here, so Publish(null) fails before anything reaches the
				// hub.
				Message = message ?? throw new ArgumentNullException(nameof(message));
			}

			public string Message { get; }

			public static void Publish(string error)
			{
				EventsHub.Publish(new OpenMediaError(error));
			}
		}

		public class ClearPlaybackState
		{
			/// <summary>
			/// This event carries no data, so the same shared instance is published every time.
			/// </summary>
			private static readonly ClearPlaybackState Instance = new();

			private ClearPlaybackState()
			{
			}

			public static void Publish()
			{
				EventsHub.Publish(Instance);
			}
		}
		
		public class ChapterDownloadingStateChanged
		{
			private ChapterDownloadingStateChanged(bool isDownloading)
			{
				IsDownloading = isDownloading;
			}

			public bool IsDownloading { get; }

			public static void Publish(bool isDownloading)
			{
				EventsHub.Publish(new ChapterDownloadingStateChanged(isDownloading));
			}
		}
	}
}
