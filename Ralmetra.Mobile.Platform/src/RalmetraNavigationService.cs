/*
 * Sends the user to the support help page. On each call the service resolves the browser service
 * and settings reader from the container, reads the stored country and opens that country's
 * support address in the external browser.
 */
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Helpers;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.Platform
{
    public interface IRalmetraNavigationService
    {
        void NavigateToSendErrorPage();
    }

    public class RalmetraNavigationService : IRalmetraNavigationService
    {
        /// <summary>
        /// Opens the support help page for the country stored in settings.
        /// </summary>
        public void NavigateToSendErrorPage()
        {
            // Both services are resolved at call time, so the registrations current when
            // navigation happens are used.
            var externalBrowserService = IoCContainer.Instance.Resolve<IExternalBrowserService>();
            var settingsReader = IoCContainer.Instance.Resolve<ISettingsReader>();
            var country = settingsReader.GetSettings<Country>(account => account.Country);
            externalBrowserService.Open(country.ToSupportHelpPageAddress());
        }
    }
}
