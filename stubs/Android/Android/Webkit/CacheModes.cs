// Stand-in for Mono.Android's Android.Webkit.CacheModes (values as Android's).
namespace Android.Webkit
{
	public enum CacheModes
	{
		Default = -1,
		Normal = 0,
		CacheElseNetwork = 1,
		NoCache = 2,
		CacheOnly = 3,
	}
}
