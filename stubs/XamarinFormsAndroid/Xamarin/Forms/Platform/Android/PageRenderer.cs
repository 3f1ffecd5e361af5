// Stand-in for Xamarin.Forms.Platform.Android's PageRenderer: a view group standing for a page
// (the app's are MAUI ones); it tells the page when it appears and disappears.
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
	using IPageController = Microsoft.Maui.Controls.IPageController;
	using Page = Microsoft.Maui.Controls.Page;

	public class PageRenderer : VisualElementRenderer<Page>
	{
		public PageRenderer(Context context) : base(context)
		{
		}

		// The older form without a context takes the one Forms.Init was given.
		public PageRenderer() : base(Forms.Context)
		{
		}

		protected override void OnAttachedToWindow()
		{
			base.OnAttachedToWindow();
			((IPageController)Element)?.SendAppearing();
		}

		protected override void OnDetachedFromWindow()
		{
			base.OnDetachedFromWindow();
			((IPageController)Element)?.SendDisappearing();
		}
	}
}
