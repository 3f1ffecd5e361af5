// Stand-in for Mono.Android's Android.Webkit.WebResourceError: why a load failed.
namespace Android.Webkit
{
	public abstract partial class WebResourceError : Java.Lang.Object
	{
		public abstract Java.Lang.ICharSequence DescriptionFormatted { get; }
		public abstract ClientError ErrorCode { get; }
	}
}
