/*
 * Logs the navigation service's current page and, if asked, waits asynchronously until that page
 * is no longer a popup. CheckForOpenPopups validates its arguments and checks the current page
 * once. Only when that page is a PopupPage does it hand off to WaitToRemoveAllPopups. That method
 * builds a service from createFun and re-reads its current page every 500 ms. The loop ends only
 * when the current page is null or not a popup.
 */
using System;
using System.Threading.Tasks;
using Ralmetra.Core.Utils.Client.Extensions;
using Optional;
using Optional.Linq;
using Mopups.Pages;
using Ralmetra.Navigation;

namespace Ralmetra.Extensions
{
    public static class RalmetraPageNavigationServiceExtensions
    {
        private static readonly TimeSpan CurrentPageAwaitDelay = TimeSpan.FromMilliseconds(500);
        private static string Tag => nameof(AppNavigationService);

        public static async Task CheckForOpenPopups(this AppNavigationService service,
            Func<AppNavigationService> createFun, bool waitForPopupsToClose = true)
        {
            if (service == null)
                throw new ArgumentNullException(nameof(service));
            if (createFun == null)
                throw new ArgumentNullException(nameof(createFun));

            // SomeNotNull maps a null current page to None, so the popup test below is false and
            // nothing is awaited.
            var currentPage = service.Current().SomeNotNull();
            Tag.LogDebug($"{nameof(CheckForOpenPopups)} current page: {currentPage}");
            // With waitForPopupsToClose false, the call only logs and returns.
            if (!waitForPopupsToClose)
                return;

            if (currentPage.Where(page => page is PopupPage).HasValue)
                await WaitToRemoveAllPopups(createFun);
        }

        private static async Task WaitToRemoveAllPopups(Func<AppNavigationService> createFun)
        {
            // Polling uses a new service from createFun, not the service passed to
            // CheckForOpenPopups.
            var service = createFun.Invoke();

            var currentPage = service.Current().SomeNotNull();
            int iterator = 0;
            while (currentPage.Where(page => page is PopupPage).HasValue)
            {
                await Task.Delay(CurrentPageAwaitDelay);

                iterator++;
                Tag.LogDebug($"{nameof(WaitToRemoveAllPopups)} sleep:{iterator}");

                // Re-read after each delay; the log shows how many 500 ms sleeps have passed.
                currentPage = service.Current().SomeNotNull();
            }

            Tag.LogDebug($"{nameof(WaitToRemoveAllPopups)} current page: {currentPage}");
        }
    }
}
