// Stand-in for MAUI Compatibility's PageExtensions (net-android): a MAUI content page as a support
// fragment. The fragment holds the page (for the host's front end, which shows MAUI pages itself);
// its Android view is an empty frame, as no MAUI handler draws on this machine.
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AView = Android.Views.View;

namespace Microsoft.Maui.Controls.Compatibility.Platform.Android
{
	public static class PageExtensions
	{
		public static AndroidX.Fragment.App.Fragment CreateSupportFragment(this ContentPage view, Context context) =>
			new PageFragment(view, context);

		/// <summary>The fragment of one page.</summary>
		public class PageFragment : AndroidX.Fragment.App.Fragment
		{
			readonly Context _context;

			public PageFragment(ContentPage page, Context context)
			{
				Page = page;
				_context = context;
			}

			public ContentPage Page { get; }

			public override AView OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) =>
				new FrameLayout(_context);
		}
	}
}
