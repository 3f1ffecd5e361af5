// Stand-in for Mono.Android's Android.Webkit.IValueCallback: told a value when it is ready.
namespace Android.Webkit
{
	public partial interface IValueCallback : Android.Runtime.IJavaObject
	{
		void OnReceiveValue(Java.Lang.Object value);
	}
}
