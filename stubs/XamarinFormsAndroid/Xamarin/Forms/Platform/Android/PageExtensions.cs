// Stand-in for Xamarin.Forms.Platform.Android's PageExtensions: a Forms page as a support fragment
// holding the page's renderer.
using Android.Content;
using Android.OS;
using Android.Views;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
	public static class PageExtensions
	{
		public static AndroidX.Fragment.App.Fragment CreateSupportFragment(this ContentPage view, Context context)
		{
			var renderer = Platform.GetRenderer(view) ?? Platform.CreateRendererWithContext(view, context);
			Platform.SetRenderer(view, renderer);
			return new PageFragment(view, renderer);
		}

		// The fragment of one page: its view is the page's renderer.
		class PageFragment : AndroidX.Fragment.App.Fragment
		{
			readonly IVisualElementRenderer _renderer;

			public PageFragment(Page page, IVisualElementRenderer renderer)
			{
				Page = page;
				_renderer = renderer;
			}

			public Page Page { get; }

			public override AView OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
			{
				_renderer.View.RemoveFromParent();
				return _renderer.View;
			}
		}
	}
}
