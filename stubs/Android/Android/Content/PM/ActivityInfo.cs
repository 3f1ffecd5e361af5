// Stand-in for Mono.Android's Android.Content.PM.ActivityInfo: an activity's class name and its application.
namespace Android.Content.PM
{
	public partial class ActivityInfo : Java.Lang.Object
	{
		public string Name { get; set; }
		public ApplicationInfo ApplicationInfo { get; set; }
	}
}
