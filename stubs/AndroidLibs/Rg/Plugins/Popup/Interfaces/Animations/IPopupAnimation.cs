// Stand-in for Rg.Plugins.Popup's IPopupAnimation: what a popup's animation does around its showing.
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using View = Microsoft.Maui.Controls.View;

namespace Rg.Plugins.Popup.Interfaces.Animations
{
	public interface IPopupAnimation
	{
		void Preparing(View content, PopupPage page);
		void Disposing(View content, PopupPage page);
		Task Appearing(View content, PopupPage page);
		Task Disappearing(View content, PopupPage page);
	}
}
