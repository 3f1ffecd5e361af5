// Stand-in for Rg.Plugins.Popup's Rg.Plugins.Popup.Pages.PopupPage: a Xamarin.Forms content page shown
// over the others, with the animation it comes and goes with.
using Rg.Plugins.Popup.Interfaces.Animations;

namespace Rg.Plugins.Popup.Pages
{
	public partial class PopupPage : Xamarin.Forms.ContentPage
	{
		public IPopupAnimation Animation { get; set; }
	}
}
