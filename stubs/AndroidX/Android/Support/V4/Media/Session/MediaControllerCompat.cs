// Stand-in for Xamarin.AndroidX.Media's Android.Support.V4.Media.Session.MediaControllerCompat: a
// controller of a session in this process (made on the session or on its token, as another app's
// controller is); its transport controls call the session's callback and its registered callbacks
// hear the session's metadata and playback state changes.
using System.Collections.Generic;
using Android.Content;
using Android.OS;

namespace Android.Support.V4.Media.Session
{
	public partial class MediaControllerCompat : Java.Lang.Object
	{
		readonly MediaSessionCompat _session;
		readonly List<Callback> _callbacks = new List<Callback>();

		public MediaControllerCompat(Context context, MediaSessionCompat session)
		{
			_session = session;
			session.Controllers.Add(this);
		}

		public MediaControllerCompat(Context context, MediaSessionCompat.Token sessionToken) : this(context, sessionToken.Session)
		{
		}

		public PlaybackStateCompat PlaybackState => _session.PlaybackState;

		public MediaMetadataCompat Metadata => _session.Metadata;

		public void RegisterCallback(Callback callback) => _callbacks.Add(callback);

		public TransportControls GetTransportControls() => new TransportControls(_session);

		internal void NotifyMetadataChanged(MediaMetadataCompat metadata)
		{
			foreach (var callback in _callbacks.ToArray())
			{
				callback.OnMetadataChanged(metadata);
			}
		}

		internal void NotifyPlaybackStateChanged(PlaybackStateCompat state)
		{
			foreach (var callback in _callbacks.ToArray())
			{
				callback.OnPlaybackStateChanged(state);
			}
		}

		protected override void Dispose(bool disposing)
		{
			_session.Controllers.Remove(this);
			base.Dispose(disposing);
		}

		public abstract partial class Callback : Java.Lang.Object
		{
			public virtual void OnMetadataChanged(MediaMetadataCompat metadata) { }
			public virtual void OnPlaybackStateChanged(PlaybackStateCompat state) { }
		}

		/// <summary>Controls that reach the session's callback (nothing happens while the session has none).</summary>
		public partial class TransportControls : Java.Lang.Object
		{
			readonly MediaSessionCompat _session;

			internal TransportControls(MediaSessionCompat session)
			{
				_session = session;
			}

			public void Play() => _session.SessionCallback?.OnPlay();
			public void Pause() => _session.SessionCallback?.OnPause();
			public void Stop() => _session.SessionCallback?.OnStop();
			public void SkipToNext() => _session.SessionCallback?.OnSkipToNext();
			public void SkipToPrevious() => _session.SessionCallback?.OnSkipToPrevious();
			public void SendCustomAction(string action, Bundle args) => _session.SessionCallback?.OnCustomAction(action, args);
			public void PlayFromMediaId(string mediaId, Bundle extras) => _session.SessionCallback?.OnPlayFromMediaId(mediaId, extras);
		}
	}
}
