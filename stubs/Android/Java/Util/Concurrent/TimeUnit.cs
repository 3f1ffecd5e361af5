// Stand-in for Mono.Android's Java.Util.Concurrent.TimeUnit (the Android head imports the namespace only, so no members).
namespace Java.Util.Concurrent
{
	public sealed partial class TimeUnit : Java.Lang.Object
	{
	}
}
