// Stand-in for Rg.Plugins.Popup's Rg.Plugins.Popup.Pages.PopupPage: a content page (a MAUI one, as the
// app's pages are) shown over the others, with the animation it comes and goes with.
using Rg.Plugins.Popup.Interfaces.Animations;

namespace Rg.Plugins.Popup.Pages
{
	public partial class PopupPage : Microsoft.Maui.Controls.ContentPage
	{
		public IPopupAnimation Animation { get; set; }
	}
}
