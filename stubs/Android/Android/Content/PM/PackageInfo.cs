// Stand-in for Mono.Android's Android.Content.PM.PackageInfo.
namespace Android.Content.PM
{
	public partial class PackageInfo : Java.Lang.Object
	{
		public string PackageName { get; set; }
		public string VersionName { get; set; }
		public int VersionCode { get; set; }
		public long LongVersionCode => VersionCode;
	}
}
