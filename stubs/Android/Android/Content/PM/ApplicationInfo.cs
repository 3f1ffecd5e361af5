// Stand-in for Mono.Android's Android.Content.PM.ApplicationInfo: an installed application's package name.
namespace Android.Content.PM
{
	public partial class ApplicationInfo : Java.Lang.Object
	{
		public string PackageName { get; set; }
	}
}
