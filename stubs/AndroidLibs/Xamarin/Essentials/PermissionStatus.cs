// Stand-in for Xamarin.Essentials' PermissionStatus (the served package lacks the Android members the head calls).
namespace Xamarin.Essentials
{
	public enum PermissionStatus
	{
		Unknown = 0,
		Denied = 1,
		Granted = 3,
	}
}
