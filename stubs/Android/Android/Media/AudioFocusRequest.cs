// Stand-in for Mono.Android's Android.Media.AudioFocusRequest.
namespace Android.Media
{
	public enum AudioFocusRequest
	{
		Failed = 0,
		Granted = 1,
		Delayed = 2,
	}
}
