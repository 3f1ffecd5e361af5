// Stand-in for Mono.Android's Android.Media.UnsupportedSchemeException.
namespace Android.Media
{
	public sealed partial class UnsupportedSchemeException : Java.Lang.Exception
	{
		public UnsupportedSchemeException(string detailMessage) : base(detailMessage) { }
	}
}
