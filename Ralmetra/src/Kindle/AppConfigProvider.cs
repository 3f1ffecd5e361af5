using Optional;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;

namespace Ralmetra.Kindle
{
    /// <summary>
    /// The app's account as the Kindle feature sees it: the signed-in user's name, password and
    /// activation from the app's settings, the app's documents folder from the platform.
    /// </summary>
    public class AppConfigProvider : IAppConfigProvider
    {
        private readonly ISettingsReader _settingsReader;
        private readonly IPlatformInfo _platformInfo;

        public AppConfigProvider(ISettingsReader settingsReader, IPlatformInfo platformInfo)
        {
            _settingsReader = settingsReader ?? throw new ArgumentNullException(nameof(settingsReader));
            _platformInfo = platformInfo ?? throw new ArgumentNullException(nameof(platformInfo));
        }

        public bool IsActivated => _settingsReader.GetSettings((IAppConfig config) => config.IsActivated);

        public Option<string> Password => _settingsReader.GetSettings((IAppConfig config) => config.Password);

        public Option<string> UserName => _settingsReader.GetSettings((IAppConfig config) => config.UserName);

        public string DocumentFolder => _platformInfo.DocumentsDir;
    }
}
