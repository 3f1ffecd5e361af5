// Stand-in for Mono.Android's Android.Media.AudioManager: audio focus goes to the last requester
// (the one before it is told of the loss, as Android does); nothing plays here.
namespace Android.Media
{
	public partial class AudioManager : Java.Lang.Object
	{
		public const string ActionAudioBecomingNoisy = "android.media.AUDIO_BECOMING_NOISY";

		IOnAudioFocusChangeListener _focusHolder;

		public AudioFocusRequest RequestAudioFocus(AudioFocusRequestClass focusRequest)
			=> RequestAudioFocus(focusRequest.Listener, Stream.Music, focusRequest.FocusGain);

		public AudioFocusRequest RequestAudioFocus(IOnAudioFocusChangeListener l, Stream streamType, AudioFocus durationHint)
		{
			IOnAudioFocusChangeListener previous;
			lock (this)
			{
				previous = _focusHolder;
				_focusHolder = l;
			}

			if (previous != null && previous != l)
			{
				previous.OnAudioFocusChange(durationHint == AudioFocus.Gain ? AudioFocus.Loss : AudioFocus.LossTransient);
			}

			return AudioFocusRequest.Granted;
		}

		public AudioFocusRequest AbandonAudioFocusRequest(AudioFocusRequestClass focusRequest) => AbandonAudioFocus(focusRequest.Listener);

		public AudioFocusRequest AbandonAudioFocus(IOnAudioFocusChangeListener l)
		{
			lock (this)
			{
				if (_focusHolder == l)
				{
					_focusHolder = null;
				}
			}

			return AudioFocusRequest.Granted;
		}

		public bool IsMusicActive => false;

		public partial interface IOnAudioFocusChangeListener : Android.Runtime.IJavaObject
		{
			void OnAudioFocusChange(AudioFocus focusChange);
		}
	}
}
