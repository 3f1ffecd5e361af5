// Stand-in for Mono.Android's Android.Content.IServiceConnection: told when a bound service's binder arrives.
namespace Android.Content
{
	public interface IServiceConnection : Android.Runtime.IJavaObject
	{
		void OnServiceConnected(ComponentName name, Android.OS.IBinder service);
		void OnServiceDisconnected(ComponentName name);
	}
}
