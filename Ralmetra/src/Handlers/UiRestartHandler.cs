/*
 * Restarts the UI by resetting navigation to WelcomeView. Then, if the app is initialised, it
 * forces a refresh of the viewer font cache.
 */
using System.Reactive;
using System.Reactive.Linq;
using Ralmetra.Core.Utils.Client;
using static Ralmetra.Mobile.Common.Requests.AppRequests;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Platform;
using Ralmetra.Mobile.Sync;
using Ralmetra.Navigation;
using Ralmetra.Viewer.Font;
using Optional;

namespace Ralmetra.Handlers
{
    public class UiRestartHandler : ISingleEventHandler<RestartUiRequest>
    {
        void ISingleEventHandler<RestartUiRequest>.Handle(RestartUiRequest @event)
        {
            Handle(@event);
        }
        public void Handle(object @event)
        {
            // Only schedules the navigation reset; the font refresh below starts as a separate
            // subscription and does not wait for it.
            NavigateToWelcomeView();

            ObservableFactory.CreateUnit(async () =>
            {
                var initer = IoCContainer.Instance.Resolve<IAppIniter>();
                // Before initialisation the font cache is left untouched.
                if (initer.IsAppInitialized)
                {
                    var viewerFontCache = IoCContainer.Instance.Resolve<IViewerFontCache>();
                    // force: true asks for a refresh even when the cache already holds data.
                    await viewerFontCache.Refresh(force: true);
                }
                
            }).Subscribe();
        }

        private void NavigateToWelcomeView()
        {
            IoCContainer.Instance.Resolve<IAppNavigationService>()
                .ResetNavigationStack("WelcomeView")
                .RunInUI()
                .Subscribe();
        }
    }
}
