// Stand-in for Mono.Android's Android.Util.DisplayMetrics: the screen of a plain phone (1080x1920, 420 dpi).
namespace Android.Util
{
	public partial class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; } = 1080;
		public int HeightPixels { get; set; } = 1920;
		public float Density { get; set; } = 2.625f;
		public float ScaledDensity { get; set; } = 2.625f;
		public int DensityDpi { get; set; } = 420;
		public float Xdpi { get; set; } = 420f;
		public float Ydpi { get; set; } = 420f;
	}
}
