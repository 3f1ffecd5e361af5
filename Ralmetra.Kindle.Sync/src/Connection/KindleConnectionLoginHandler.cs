using System.Text;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets.Requests.Stats;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Common.Platform;
using Ralmetra.Kindle.Db;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Sync.Stats;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Kindle.Sync.Connection;

/// <summary>
/// Signs a core connection in as the stored user on the activated Kindle, and hands the server's
/// subscription answer to the unlimited manager. With stats, the Kindle's reading progress not
/// reported yet goes with the login and is remembered once the server took it.
/// </summary>
public class KindleConnectionLoginHandler : IKindleConnectionLoginHandler
{
    private readonly IContainer _container;

    public KindleConnectionLoginHandler(IContainer container)
    {
        _container = container ?? throw new ArgumentNullException(nameof(container));
    }

    public void LoginWithoutStats(ICoreConnection connection)
    {
        if (connection == null) throw new ArgumentNullException(nameof(connection));

        var response = connection.Login(CreateLoginRequest());
        _container.Resolve<IKindleUnlimitedManager>().ProcessUnlimitedResponse(response);
    }

    public void LoginWithStats(ICoreConnection connection)
    {
        if (connection == null) throw new ArgumentNullException(nameof(connection));

        var stats = _container.Resolve<IKindleReadingStatsService>().CollectReadingStats();
        var request = CreateLoginRequest();
        foreach (var book in stats)
        {
            var sessions = new BookReadSessions { BookId = book.RemoteId };
            sessions.AddReadSession(new SingleReadSession
            {
                WordCount = (int)(book.FurthestPercent * book.WordCount / 100),
                ReadTimeSeconds = 1,
                TimeZoneUtsOffset = (int)DateTimeOffset.Now.Offset.TotalHours,
                ReadRegions = Array.Empty<byte>(),
                WasListening = false
            });
            request.AddReadStats(sessions);
        }

        request.SaveSessions();
        this.LogDebug($"{nameof(LoginWithStats)} reading stats of {stats.Count} books");
        var response = connection.Login(request);
        _container.Resolve<IKindleUnlimitedManager>().ProcessUnlimitedResponse(response, stats);
    }

    private LoginRequest CreateLoginRequest()
    {
        var appConfig = _container.Resolve<IAppConfigProvider>();
        var deviceId = _container.Resolve<IKindleRealmFactory>().UseRepository<IKindleSettingsRepository, long>(
            repository => repository.KindleConfig.DeviceId.ValueOr(-1));
        return new LoginRequest
        {
            User = Encoding.UTF8.GetBytes(appConfig.UserName.ValueOr(string.Empty)),
            Password = Encoding.UTF8.GetBytes(appConfig.Password.ValueOr(string.Empty)),
            DeviceId = deviceId,
            AppVersion = _container.Resolve<IKindlePlatformInfo>().AppVersion
        };
    }
}
