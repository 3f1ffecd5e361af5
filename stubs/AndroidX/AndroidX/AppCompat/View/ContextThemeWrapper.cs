// Stand-in for Xamarin.AndroidX.AppCompat's AndroidX.AppCompat.View.ContextThemeWrapper: a context with a
// theme (kept by its id; nothing is styled).
using Android.Content;

namespace AndroidX.AppCompat.View
{
	public partial class ContextThemeWrapper : ContextWrapper
	{
		public ContextThemeWrapper(Context @base, int themeResId) : base(@base)
		{
			ThemeResId = themeResId;
		}

		public int ThemeResId { get; }
	}
}
