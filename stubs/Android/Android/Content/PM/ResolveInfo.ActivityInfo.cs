// Stand-in for Mono.Android's Android.Content.PM.ResolveInfo: the activity that takes the intent.
namespace Android.Content.PM
{
	public partial class ResolveInfo
	{
		public ActivityInfo ActivityInfo { get; set; }
	}
}
