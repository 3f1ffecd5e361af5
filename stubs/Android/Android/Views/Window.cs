// Stand-in for Mono.Android's Android.Views.Window: an activity's window keeps its flags, bar
// colours and attributes, and its decor view (a frame holding the content frame, id android.R.id.content).
using Android.Content;
using Android.Graphics;
using Android.Widget;

namespace Android.Views
{
	public partial class Window : Java.Lang.Object
	{
		/// <summary>android.R.id.content.</summary>
		const int ContentId = 16908290;

		FrameLayout _decorView;

		public Window(Context context) { Context = context; }

		public Context Context { get; }
		public WindowManagerLayoutParams Attributes { get; set; } = new WindowManagerLayoutParams();
		public Color StatusBarColor { get; private set; }
		public Color NavigationBarColor { get; private set; }

		public View DecorView
		{
			get
			{
				if (_decorView == null)
				{
					_decorView = new FrameLayout(Context);
					_decorView.AddView(new FrameLayout(Context) { Id = ContentId });
				}
				return _decorView;
			}
		}

		/// <summary>The content frame the activity's views go into.</summary>
		public ViewGroup ContentParent => (ViewGroup)DecorView.FindViewById(ContentId);

		public void AddFlags(WindowManagerFlags flags) => SetFlags(flags, flags);
		public void ClearFlags(WindowManagerFlags flags) => SetFlags(0, flags);

		public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) =>
			Attributes.Flags = (Attributes.Flags & ~mask) | (flags & mask);

		public void SetStatusBarColor(Color color) => StatusBarColor = color;
		public void SetNavigationBarColor(Color color) => NavigationBarColor = color;
		public void SetSoftInputMode(SoftInput mode) => Attributes.SoftInputMode = mode;
	}
}
