// Stand-in for Mono.Android's Android.Webkit.WebSettings: a web view's settings, kept.
namespace Android.Webkit
{
	public partial class WebSettings : Java.Lang.Object
	{
		public bool JavaScriptEnabled { get; set; }
		public bool DomStorageEnabled { get; set; }
		public bool AllowContentAccess { get; set; } = true;
		public bool AllowFileAccess { get; set; }
		public bool AllowFileAccessFromFileURLs { get; set; }
		public bool AllowUniversalAccessFromFileURLs { get; set; }
		public bool DisplayZoomControls { get; set; } = true;
		public bool BuiltInZoomControls { get; set; }
		public bool LoadWithOverviewMode { get; set; }
		public bool UseWideViewPort { get; set; }
		public bool MediaPlaybackRequiresUserGesture { get; set; } = true;
		public int TextZoom { get; set; } = 100;
		public CacheModes CacheMode { get; set; } = CacheModes.Default;
		public MixedContentHandling MixedContentMode { get; set; } = MixedContentHandling.NeverAllow;
		public string UserAgentString { get; set; }
	}
}
