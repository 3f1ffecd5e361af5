using System;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Mopups.Interfaces;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Navigation
{
    /// <summary>
    /// The app's window: named for the platform (its title), or built around its first page.
    /// The back button goes to the top popup first: unless the popup handles it, the app's navigation
    /// closes it. With no popup, the top modal page, else the window's page, gets it, as in any window.
    /// </summary>
    public class RalmetraWindow : Window, IWindow
    {
        public RalmetraWindow(string name)
        {
            Title = name;
        }

        public RalmetraWindow(Page page) : base(page)
        {
        }

        bool IWindow.BackButtonClicked()
        {
            var popup = IoCContainer.Instance.Resolve<IPopupNavigation>().PopupStack.LastOrDefault();
            if (popup == null)
                return (Navigation.ModalStack.LastOrDefault() ?? Page)?.SendBackButtonPressed() ?? false;
            if (!popup.SendBackButtonPressed())
                IoCContainer.Instance.Resolve<IAppNavigationService>().GoBack().Subscribe();
            return true;
        }
    }
}
