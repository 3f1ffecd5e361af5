using System;
using Prism.Navigation;
using Ralmetra.Browser;
using Ralmetra.Navigation;

namespace Ralmetra.Shelf.Kindle
{
    internal static class KindleInstructions
    {
        /// <summary>
        /// Reports the button's click and opens the support article of a setup step in the bottom
        /// browser.
        /// </summary>
        public static void ShowInstructions(this IAppNavigationService navigationService, IActionButtonInfo actionButtonInfo, BrowserAction instructions)
        {
            actionButtonInfo.PublishClickedEvent();
            navigationService.NavigateTo(Constants.Views.BrowserViewBottom, new NavigationParameters
            {
                { BrowserActionViewModel.BrowserActionNav, instructions }
            }).Subscribe();
        }
    }
}
