/*
 * Reads the installed package's version code and name from the Android package manager. Each read
 * looks up the app's own package with no extra flags.
 */
using Android.App;
using Android.Content.PM;
using Ralmetra.Mobile.Common.App;

namespace Ralmetra.Droid.Native
{
	public class DroidAppInfoService : AppInfoService
	{
		protected override int ReadVersionCode()
		{
			var ctx = Application.Context;
			return ctx.PackageManager.GetPackageInfo(ctx.PackageName, 0).VersionCode;
		}

		protected override string ReadVersionName()
		{
			var ctx = Application.Context;
			return ctx.PackageManager.GetPackageInfo(ctx.PackageName, 0).VersionName;
		}
	}
}
