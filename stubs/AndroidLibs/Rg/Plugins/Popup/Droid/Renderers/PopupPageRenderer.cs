// Stand-in for Rg.Plugins.Popup's Android PopupPageRenderer: the page renderer of a popup page; while
// it is attached to a window its page is on the popup stack.
using Android.Content;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Droid.Renderers
{
	public partial class PopupPageRenderer : Xamarin.Forms.Platform.Android.PageRenderer
	{
		public PopupPageRenderer(Context context) : base(context) { }

		protected override void OnAttachedToWindow()
		{
			base.OnAttachedToWindow();
			if (Element is PopupPage page)
			{
				Popup.Add(page);
			}
		}

		protected override void OnDetachedFromWindow()
		{
			if (Element is PopupPage page)
			{
				Popup.Remove(page);
			}

			base.OnDetachedFromWindow();
		}
	}
}
