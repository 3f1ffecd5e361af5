// Stand-in for Mono.Android's Android.Content.PM.Permission (minimal, for the
// Xamarin.Essentials stand-in): whether a permission is granted.
namespace Android.Content.PM
{
	public enum Permission
	{
		Denied = -1,
		Granted = 0,
	}
}
