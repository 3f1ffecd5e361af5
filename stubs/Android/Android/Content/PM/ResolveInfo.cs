// Stand-in for Mono.Android's Android.Content.PM.ResolveInfo: an activity that takes an intent.
namespace Android.Content.PM
{
	public partial class ResolveInfo : Java.Lang.Object
	{
	}
}
