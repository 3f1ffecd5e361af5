// Stand-in for Xamarin.AndroidX.Media's Android.Support.V4.Media.Session.MediaSessionCompat: a media
// session that keeps its flags, metadata and playback state, tells the controllers made on it of
// changes, and hands transport controls and media buttons to its callback. No audio is played.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.Support.V4.Media.Session
{
	public partial class MediaSessionCompat : Java.Lang.Object
	{
		public const int FlagHandlesMediaButtons = 1;
		public const int FlagHandlesTransportControls = 2;

		internal readonly List<MediaControllerCompat> Controllers = new List<MediaControllerCompat>();

		public MediaSessionCompat(Context context, string tag, ComponentName mbrComponent, PendingIntent mbrIntent)
		{
			SessionToken = new Token(this);
		}

		public Token SessionToken { get; }
		public bool Active { get; set; }
		public int Flags { get; private set; }
		public Callback SessionCallback { get; private set; }
		public MediaMetadataCompat Metadata { get; private set; }
		public PlaybackStateCompat PlaybackState { get; private set; }

		public void SetFlags(int flags) => Flags = flags;

		public void SetCallback(Callback callback)
		{
			if (SessionCallback != null)
			{
				SessionCallback.Session = null;
			}

			SessionCallback = callback;
			if (callback != null)
			{
				callback.Session = this;
			}
		}

		public void SetMetadata(MediaMetadataCompat metadata)
		{
			Metadata = metadata;
			foreach (var controller in Controllers.ToArray())
			{
				controller.NotifyMetadataChanged(metadata);
			}
		}

		public void SetPlaybackState(PlaybackStateCompat state)
		{
			PlaybackState = state;
			foreach (var controller in Controllers.ToArray())
			{
				controller.NotifyPlaybackStateChanged(state);
			}
		}

		public void Release()
		{
			Active = false;
			SetCallback(null);
			Controllers.Clear();
		}

		internal bool DispatchMediaButton(Intent mediaButtonIntent)
			=> Active && SessionCallback != null && SessionCallback.OnMediaButtonEvent(mediaButtonIntent);

		public partial class Token : Java.Lang.Object
		{
			internal Token(MediaSessionCompat session)
			{
				Session = session;
			}

			internal MediaSessionCompat Session { get; }
		}

		/// <summary>What the session does on a transport control or media button; the app overrides it.</summary>
		public abstract partial class Callback : Java.Lang.Object
		{
			internal MediaSessionCompat Session { get; set; }

			public virtual void OnPlay() { }
			public virtual void OnPause() { }
			public virtual void OnStop() { }
			public virtual void OnSkipToNext() { }
			public virtual void OnSkipToPrevious() { }
			public virtual void OnPrepare() { }
			public virtual void OnPrepareFromSearch(string query, Bundle extras) { }
			public virtual void OnPlayFromSearch(string query, Bundle extras) { }
			public virtual void OnPlayFromMediaId(string mediaId, Bundle extras) { }
			public virtual void OnCustomAction(string action, Bundle extras) { }

			/// <summary>
			/// A key-down of a media key becomes the matching transport control (play/pause toggles by the
			/// session's playback state); anything else is not handled.
			/// </summary>
			public virtual bool OnMediaButtonEvent(Intent mediaButtonEvent)
			{
				var keyEvent = mediaButtonEvent?.GetParcelableExtra(Intent.ExtraKeyEvent) as KeyEvent;
				if (keyEvent == null || keyEvent.Action != KeyEventActions.Down)
				{
					return false;
				}

				switch (keyEvent.KeyCode)
				{
					case Keycode.MediaPlay:
						OnPlay();
						return true;
					case Keycode.MediaPause:
						OnPause();
						return true;
					case Keycode.MediaStop:
						OnStop();
						return true;
					case Keycode.MediaNext:
						OnSkipToNext();
						return true;
					case Keycode.MediaPrevious:
						OnSkipToPrevious();
						return true;
					case Keycode.MediaPlayPause:
					case Keycode.Headsethook:
						if (Session?.PlaybackState?.State == PlaybackStateCompat.StatePlaying)
						{
							OnPause();
						}
						else
						{
							OnPlay();
						}

						return true;
					default:
						return false;
				}
			}
		}
	}
}
