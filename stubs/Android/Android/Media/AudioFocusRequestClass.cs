// Stand-in for Mono.Android's Android.Media.AudioFocusRequestClass (android.media.AudioFocusRequest).
namespace Android.Media
{
	public sealed partial class AudioFocusRequestClass : Java.Lang.Object
	{
		AudioFocusRequestClass(Builder builder)
		{
			FocusGain = builder.FocusGain;
			Listener = builder.Listener;
			AudioAttributes = builder.Attributes;
			AcceptsDelayedFocusGain = builder.AcceptsDelayed;
			WillPauseWhenDucked = builder.PauseWhenDucked;
		}

		public AudioFocus FocusGain { get; }
		public AudioAttributes AudioAttributes { get; }
		public bool AcceptsDelayedFocusGain { get; }
		public bool WillPauseWhenDucked { get; }
		internal AudioManager.IOnAudioFocusChangeListener Listener { get; }

		public sealed partial class Builder : Java.Lang.Object
		{
			public Builder(AudioFocus focusGain) { FocusGain = focusGain; }

			internal AudioFocus FocusGain { get; }
			internal AudioManager.IOnAudioFocusChangeListener Listener { get; private set; }
			internal AudioAttributes Attributes { get; private set; }
			internal bool AcceptsDelayed { get; private set; }
			internal bool PauseWhenDucked { get; private set; }

			public Builder SetOnAudioFocusChangeListener(AudioManager.IOnAudioFocusChangeListener listener) { Listener = listener; return this; }
			public Builder SetAudioAttributes(AudioAttributes attributes) { Attributes = attributes; return this; }
			public Builder SetAcceptsDelayedFocusGain(bool acceptsDelayedFocusGain) { AcceptsDelayed = acceptsDelayedFocusGain; return this; }
			public Builder SetWillPauseWhenDucked(bool pauseOnDuck) { PauseWhenDucked = pauseOnDuck; return this; }
			public AudioFocusRequestClass Build() => new AudioFocusRequestClass(this);
		}
	}
}
