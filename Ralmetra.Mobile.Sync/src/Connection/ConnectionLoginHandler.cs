using System.Text;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Extensions;

namespace Ralmetra.Mobile.Sync.Connection;

/// <summary>
/// Signs a core connection in as the stored user on this device. With stats, the reading sessions
/// not sent yet go with the login and are marked as sent once the server accepted it.
/// </summary>
public class ConnectionLoginHandler : IConnectionLoginHandler
{
    private readonly IContainer _container;
    private readonly ISettingsReader _settingsReader;
    private readonly IPlatformInfo _platformInfo;

    public ConnectionLoginHandler(IContainer container)
    {
        _container = container;
        _settingsReader = container.Resolve<ISettingsReader>();
        _platformInfo = container.Resolve<IPlatformInfo>();
    }

    /// <summary>
    /// Returns whether the server wants the books to delete fetched in this session.
    /// </summary>
    public bool LoginWithStats(ICoreConnection connection)
    {
        var request = CreateLoginRequest();
        var timeStatsService = _container.Resolve<ITimeStatsService>();
        var stats = timeStatsService.GetNotSendStats().ToList();
        request.SetupReadSessionData(stats);

        var response = connection.Login(request);
        timeStatsService.MarkStatsAsSend(stats);

        return response.NeedToFetchBooksToDelete;
    }

    public bool LoginWithoutStats(ICoreConnection connection)
    {
        return connection.Login(CreateLoginRequest()).NeedToFetchBooksToDelete;
    }

    private LoginRequest CreateLoginRequest()
    {
        this.LogDebug("CreateLoginRequest started");
        return _settingsReader.GetSettings(config => new LoginRequest
        {
            User = Encoding.UTF8.GetBytes(config.UserName.ValueOr(string.Empty)),
            Password = Encoding.UTF8.GetBytes(config.Password.ValueOr(string.Empty)),
            DeviceId = config.DeviceIdOrDefault,
            AppVersion = _platformInfo.AppVersion,
            OsVersion = _platformInfo.OsVersionString,
            PushId = config.PushRegistrationId.ValueOr((string)null)
        });
    }
}
