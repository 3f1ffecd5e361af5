using Ralmetra.Mobile.Common.Helpers;
using Ralmetra.Mobile.Db.Settings;

namespace Ralmetra.Mobile.Sync.Connection;

/// <summary>
/// The app's connection settings: the resolver's address and account from the app's constants (the
/// configured service), the sync server's address and certificate name from the stored app config,
/// read on every access, so a newly resolved server is used at once.
/// </summary>
public class ConnectionSettings : IConnectionSettings
{
    private readonly ISettingsReader _settingsReader;

    public ConnectionSettings(ISettingsReader settingsReader)
    {
        _settingsReader = settingsReader ?? throw new ArgumentNullException(nameof(settingsReader));
    }

    public string ResolverClientUrl => AppConstants.ResolverClientUrl;

    public string ResolverClientAParam => AppConstants.ResolverUser;

    public string ResolverClientBParam => AppConstants.ResolverPassword;

    public string ServerAddress => _settingsReader.GetSettings(config => config.ServerAddress);

    public int ServerPort => AppConstants.ServerPort;

    public string ServerCertName => _settingsReader.GetSettings(config => config.BaseAddress);

    public string CatalogueServiceUrl => $"{ServerAddress}/svc/catalogue";
}
