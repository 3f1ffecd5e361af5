// Stand-in for Mono.Android's Android.Webkit.MixedContentHandling (values as Android's).
namespace Android.Webkit
{
	public enum MixedContentHandling
	{
		AlwaysAllow = 0,
		NeverAllow = 1,
		CompatibilityMode = 2,
	}
}
