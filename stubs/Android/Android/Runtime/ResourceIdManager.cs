// Stand-in for Mono.Android's Android.Runtime.ResourceIdManager: Xamarin.Android renumbers the resource ids of
// referenced libraries to the app's final ids on first use of Resource; the stand-in's ids are final when built,
// so there is nothing to renumber.
namespace Android.Runtime
{
	public static class ResourceIdManager
	{
		public static void UpdateIdValues()
		{
		}
	}
}
