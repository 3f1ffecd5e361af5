// Stand-in for Mono.Android's Android.Content.Res.Configuration: a phone held upright in day mode.
namespace Android.Content.Res
{
	public partial class Configuration : Java.Lang.Object
	{
		public Configuration() { }

		public Configuration(Configuration other)
		{
			Orientation = other.Orientation;
			UiMode = other.UiMode;
			ScreenWidthDp = other.ScreenWidthDp;
			ScreenHeightDp = other.ScreenHeightDp;
			SmallestScreenWidthDp = other.SmallestScreenWidthDp;
			FontScale = other.FontScale;
			DensityDpi = other.DensityDpi;
			ScreenLayout = other.ScreenLayout;
		}

		public Orientation Orientation { get; set; } = Orientation.Portrait;
		public UiMode UiMode { get; set; } = UiMode.TypeNormal | UiMode.NightNo;
		public int ScreenWidthDp { get; set; } = 411;
		public int ScreenHeightDp { get; set; } = 731;
		public int SmallestScreenWidthDp { get; set; } = 411;
		public float FontScale { get; set; } = 1f;
		public int DensityDpi { get; set; } = 420;
		public ScreenLayout ScreenLayout { get; set; } = ScreenLayout.SizeNormal;

		public override string ToString() => $"{{orientation={Orientation} uiMode={UiMode} w{ScreenWidthDp}dp h{ScreenHeightDp}dp sw{SmallestScreenWidthDp}dp}}";
	}
}
