// Stand-in for Mono.Android's Android.Content.PM.ApplicationInfo: an installed application's package name and data folder.
namespace Android.Content.PM
{
	public partial class ApplicationInfo : Java.Lang.Object
	{
		public string PackageName { get; set; }
		public string DataDir { get; set; }
	}
}
