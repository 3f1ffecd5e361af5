/*
 * Opens addresses in an external browser. The abstract class resolves a settings reader once at
 * construction and turns a UniversalAddressType into an https URL built on the stored base
 * address. Opening string URLs and Uri values is left to platform subclasses.
 */
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Helpers;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.Platform
{
    public interface IExternalBrowserService
    {
        void Open(UniversalAddressType universalAddress);

        void Open(string url);

        void Open(System.Uri uri);
    }

    public abstract class ExternalBrowserService : IExternalBrowserService
    {
        private readonly ISettingsReader _settingsReader;

        /// <summary>
        /// The reader is kept, but GetSettings runs on every Open, so a changed base address is
        /// picked up on the next call.
        /// </summary>
        protected ExternalBrowserService(IContainer container)
        {
            _settingsReader = container.Resolve<ISettingsReader>();
        }

        /// <summary>
        /// Builds an https URL from the stored base address and the address's path part, then opens
        /// it through the string overload.
        /// </summary>
        public void Open(UniversalAddressType universalAddress)
        {
            var baseAddress = _settingsReader.GetSettings(appConfig => appConfig.BaseAddress);

            var url = $"https://{baseAddress}/{universalAddress.ToUriPart()}";

            Open(url);
        }

        public abstract void Open(string url);

        public abstract void Open(System.Uri uri);
    }
}
