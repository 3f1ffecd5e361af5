// Stand-in for Mono.Android's Android.Content.PM.PackageManager: this device holds the app alone;
// its version is the host program's.
using System.Collections.Generic;
using System.Reflection;

namespace Android.Content.PM
{
	public partial class PackageManager : Java.Lang.Object
	{
		internal static readonly PackageManager Instance = new PackageManager();

		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			var version = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
			return new PackageInfo
			{
				PackageName = packageName,
				VersionName = version.ToString(3),
				VersionCode = version.Major * 10000 + version.Minor * 100 + version.Build,
			};
		}

		/// <summary>No other app is installed here, so no activity takes an outside intent.</summary>
		public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) => new List<ResolveInfo>();
	}
}
