using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Platform;

namespace Ralmetra.Extensions
{
    public static class UIThemeExtensions
    {
        /// <summary>
        /// The theme the user chose in the settings; SystemDefault while the database is not open yet
        /// (the platform reports the device's theme from its first configuration on).
        /// </summary>
        public static UITheme FromSettingsOrDefault()
        {
            if (!IoCContainer.Instance.Resolve<IAppIniter>().IsDbInitialized)
                return UITheme.SystemDefault;

            return IoCContainer.Instance.Resolve<ISettingsReader>().GetSettings((IAccountSettings settings) => settings.Theme);
        }
    }
}
