// Stand-in for MAUI Compatibility's PageExtensions (net-android): a MAUI content page as a support
// fragment. The fragment holds the page (for the host's front end, which shows MAUI pages itself);
// its Android view is a frame of the renderers that the app exports for the page's elements (as
// MAUI's compatibility layer makes them those elements' platform views); no MAUI handler draws the
// other elements on this machine. The page is shown in a window of the app (MAUI raises a page's
// appearing only there): it appears when the fragment's view is made (the fragment shown) and
// disappears when that view is destroyed (the fragment removed), as its renderer tells it when it is
// attached to and detached from the activity's window.
using System.Collections.Generic;
using System.Linq;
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

			public override AView OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
			{
				var frame = new FrameLayout(_context);
				foreach (var element in Rendered(Page))
				{
					var renderer = Xamarin.Forms.Platform.Android.Platform.GetRenderer(element)
					               ?? Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(element, _context);
					Xamarin.Forms.Platform.Android.Platform.SetRenderer(element, renderer);
					frame.AddView(renderer.View);
				}
				if (Page.Window == null && Application.Current != null)
					new Window(Page).Parent = Application.Current;
				((IPageController)Page).SendAppearing();
				return frame;
			}

			public override void OnDestroyView()
			{
				((IPageController)Page).SendDisappearing();
				base.OnDestroyView();
			}

			/// <summary>The page's elements that have an exported renderer, outside those of other such elements.</summary>
			static IEnumerable<VisualElement> Rendered(Element element) =>
				((IVisualTreeElement)element).GetVisualChildren().OfType<VisualElement>().SelectMany(child =>
					Xamarin.Forms.Internals.Registrar.Registered.GetHandlerTypeForObject(child) != null ? new[] { child } : Rendered(child));
		}
	}
}
