// Stand-in for Mono.Android's Android.App.NotificationVisibility.
namespace Android.App
{
	public enum NotificationVisibility
	{
		Secret = -1,
		Private = 0,
		Public = 1,
	}
}
