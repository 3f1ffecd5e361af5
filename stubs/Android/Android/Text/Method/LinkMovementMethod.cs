// Stand-in for Mono.Android's Android.Text.Method.IMovementMethod and LinkMovementMethod: how a text view's text is
// moved through; the link one lets taps follow its links (nothing is drawn or tapped here).
namespace Android.Text.Method
{
	public interface IMovementMethod : Android.Runtime.IJavaObject
	{
	}

	public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
	{
		static LinkMovementMethod _instance;

		public static IMovementMethod Instance => _instance ??= new LinkMovementMethod();
	}
}
