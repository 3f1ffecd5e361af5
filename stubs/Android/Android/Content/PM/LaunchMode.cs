// Stand-in for Mono.Android's Android.Content.PM.LaunchMode: an activity's launch mode.
namespace Android.Content.PM
{
	public enum LaunchMode
	{
		Multiple = 0,
		SingleTop = 1,
		SingleTask = 2,
		SingleInstance = 3,
	}
}
