// Stand-in for Mono.Android's Android.Views.FeedbackConstants (values as Android's).

namespace Android.Views
{
	public enum FeedbackConstants
	{
		LongPress = 0,
		VirtualKey = 1,
		KeyboardTap = 3,
	}
}
