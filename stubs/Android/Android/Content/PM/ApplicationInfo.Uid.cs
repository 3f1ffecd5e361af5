// Part of the Mono.Android stand-in for Android.Content.PM.ApplicationInfo: the application's user id.
namespace Android.Content.PM
{
	public partial class ApplicationInfo
	{
		public int Uid { get; set; }
	}
}
