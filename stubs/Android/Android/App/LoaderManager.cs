// Stand-in for Mono.Android's Android.App.LoaderManager (the platform's, before the Support
// library's): the older app names the type only in a using alias.
namespace Android.App
{
	public abstract class LoaderManager : Java.Lang.Object
	{
	}
}
