// Stand-in for Mono.Android's Android.Media.AudioAttributes: what a sound is and is for.
namespace Android.Media
{
	public sealed partial class AudioAttributes : Java.Lang.Object
	{
		AudioAttributes(AudioContentType contentType, AudioUsageKind usage)
		{
			ContentType = contentType;
			Usage = usage;
		}

		public AudioContentType ContentType { get; }
		public AudioUsageKind Usage { get; }

		public partial class Builder : Java.Lang.Object
		{
			AudioContentType _contentType;
			AudioUsageKind _usage;

			public Builder SetContentType(AudioContentType contentType) { _contentType = contentType; return this; }
			public Builder SetUsage(AudioUsageKind usage) { _usage = usage; return this; }
			public AudioAttributes Build() => new AudioAttributes(_contentType, _usage);
		}
	}
}
