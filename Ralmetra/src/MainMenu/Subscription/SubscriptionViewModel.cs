using Prism.Navigation;
using Ralmetra.Browser;
using Ralmetra.Mobile.IoC;
using Ralmetra.Sync;

namespace Ralmetra.MainMenu.Subscription
{
    /// <summary>
    /// The subscription screen of the menu: the in-app browser on the catalogue's subscription page
    /// (the user signed in through the posted account data). When a browser screen closes, the
    /// subscription may have changed on the page, so the app syncs.
    /// </summary>
    public class SubscriptionViewModel : BrowserActionViewModel
    {
        private readonly ISyncHandler _syncHandler;

        public SubscriptionViewModel(IContainer container) : base(container)
        {
            _syncHandler = container.Resolve<ISyncHandler>();
        }

        /// <summary>
        /// Opened from the menu without parameters: the subscription page is loaded.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            if (!parameters.ContainsKey(BrowserActionNav))
            {
                parameters.Add(BrowserActionNav, BrowserAction.Subscription);
                parameters.Add(LoadTargetUrlNav, true);
            }

            base.OnNavigatedTo(parameters);
        }

        protected override void HandleBrowserClosed()
        {
            base.HandleBrowserClosed();
            _syncHandler.HandleSync();
        }
    }
}
