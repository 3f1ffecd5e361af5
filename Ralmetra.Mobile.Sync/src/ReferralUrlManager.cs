using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Connection;
using Optional;

namespace Ralmetra.Mobile.Sync;

/// <summary>
/// Keeps the account's referral link (the one "recommend to friends" shares) in the stored
/// subscription info: as a login's response brings it, or asked of the core for the activated device.
/// </summary>
public class ReferralUrlManager : IReferralUrlManager
{
    private readonly IConnectionFactory _connectionFactory;
    private readonly IRealmFactory _realmFactory;

    public ReferralUrlManager(IContainer container)
    {
        _connectionFactory = container.Resolve<IConnectionFactory>();
        _realmFactory = container.Resolve<IRealmFactory>();
    }

    public void Sync()
    {
        var deviceId = _realmFactory.WithRealm(realm => Db.ContainerExtensions.ResolveWithRealm<ISettingsRepository>(IoCContainer.Instance, realm).AppConfig.DeviceId);
        deviceId.MatchSome(id =>
        {
            using var connection = _connectionFactory.CreateCore();
            ProcessReferralUrl(connection.GetReferralUrl(id).SomeNotNull());
        });
    }

    public void ProcessReferralUrl(Option<string> referralUrl) =>
        _realmFactory.WithRealm(realm => Db.ContainerExtensions.ResolveWithRealm<IUnlimitedInfoRepository>(IoCContainer.Instance, realm).UpdateReferralUrl(referralUrl));
}
