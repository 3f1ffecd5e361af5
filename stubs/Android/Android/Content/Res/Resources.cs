// Stand-in for Mono.Android's Android.Content.Res.Resources: the app's assets and the screen's
// metrics of a plain phone.
namespace Android.Content.Res
{
	public partial class Resources : Java.Lang.Object
	{
		public Resources(Context context)
		{
		}

		public AssetManager Assets { get; } = new AssetManager();

		public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
	}
}
