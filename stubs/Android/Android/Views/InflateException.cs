// Stand-in for Mono.Android's Android.Views.InflateException: a layout could not be inflated.
namespace Android.Views
{
	public partial class InflateException : Java.Lang.RuntimeException
	{
		public InflateException() { }
		public InflateException(string message) : base(message) { }
	}
}
