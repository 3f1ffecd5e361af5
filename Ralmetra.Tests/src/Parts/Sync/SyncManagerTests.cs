using System.Reactive.Linq;
using System.Text;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.IoC.DryIoc;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Mobile.Sync.Publications.Rating;
using Optional;
using Optional.Unsafe;
using Realms;

namespace Ralmetra.Tests.Parts.Sync
{
    /// <summary>
    /// SyncManager on a core connection: it signs in as the stored user, runs the requested step
    /// and always logs out.
    /// </summary>
    public class SyncManagerTests
    {
        private Mock<IExtendedCoreConnection> connection;
        private Mock<IConnectivity> connectivity;
        private Mock<IConnectionFactory> connectionFactory;
        private Mock<IPublicationRatingSyncService> ratingSync;
        private Mock<IAppConfig> appConfig;
        private LoginRequest sentLogin;

        [SetUp]
        public void SetUp()
        {
            connection = new Mock<IExtendedCoreConnection>();
            connection.Setup(c => c.IsAuthenticated).Returns(true);
            connection.Setup(c => c.Login(It.IsAny<LoginRequest>()))
                .Callback<LoginRequest>(r => sentLogin = r)
                .Returns(new LoginUnlimitedResponse());
            connectivity = new Mock<IConnectivity>();
            connectivity.Setup(c => c.IsConnected).Returns(true);
            connectionFactory = new Mock<IConnectionFactory>();
            connectionFactory.Setup(f => f.CreateCore()).Returns(connection.Object);
            ratingSync = new Mock<IPublicationRatingSyncService>();

            appConfig = new Mock<IAppConfig>();
            appConfig.Setup(c => c.IsUserLoggedIn).Returns(true);
            appConfig.Setup(c => c.UserName).Returns("reader".Some());
            appConfig.Setup(c => c.Password).Returns("secret".Some());
            appConfig.Setup(c => c.DeviceIdOrDefault).Returns(42L);
            var settings = new Mock<ISettingsReader>();
            settings.Setup(s => s.GetSettings(It.IsAny<Func<IAppConfig, LoginRequest>>()))
                .Returns((Func<IAppConfig, LoginRequest> select) => select(appConfig.Object));
            settings.Setup(s => s.GetSettings(It.IsAny<Func<IAppConfig, bool>>()))
                .Returns((Func<IAppConfig, bool> select) => select(appConfig.Object));
            var realmFactory = new Mock<IRealmFactory>();
            realmFactory.Setup(r => r.WithRealm(It.IsAny<Action<Realm>>())).Callback<Action<Realm>>(action => action(null));
            var timeStats = new Mock<ITimeStatsService>();
            timeStats.Setup(t => t.GetNotSendStats()).Returns(Array.Empty<Ralmetra.Mobile.Db.Publications.Stats.ITimeStats>());

            var container = new DryIocAdapter();
            IoCContainer.ConfigureContainer(container);
            container.RegisterConstant(new Mock<ILogService>().Object);
            container.RegisterConstant(connectivity.Object);
            container.RegisterConstant(connectionFactory.Object);
            container.RegisterConstant(settings.Object);
            container.RegisterConstant(new Mock<ISettingsWriter>().Object);
            container.RegisterConstant(new Mock<IPlatformInfo>().Object);
            container.RegisterConstant(timeStats.Object);
            container.RegisterConstant(realmFactory.Object);
            container.RegisterConstant(ratingSync.Object);
            container.RegisterType<IConnectionLoginHandler, ConnectionLoginHandler>();
        }

        private Option<Guid, SynchronizationError> Sync(SyncRequest request) =>
            SyncManager.Create(IoCContainer.Instance).Synchronize(request).Wait();

        [Test]
        public void RatingsSync_SignsInAsTheStoredUser_RunsTheStepAndLogsOut()
        {
            var requestId = Guid.NewGuid();

            var result = Sync(SyncRequest.SyncRatingsRequest(requestId));

            Assert.AreEqual(requestId, result.ValueOrFailure());
            Assert.AreEqual("reader", Encoding.UTF8.GetString(sentLogin.User));
            Assert.AreEqual(42L, sentLogin.DeviceId);
            ratingSync.Verify(r => r.SyncRating(connection.Object));
            connection.Verify(c => c.Logout());
            connection.Verify(c => c.Dispose());
        }

        [Test]
        public void FailingStep_StillLogsOut_AndReportsAGeneralError()
        {
            ratingSync.Setup(r => r.SyncRating(It.IsAny<Ralmetra.Core.Comm.Client.ICoreConnection>()))
                .Throws(new InvalidOperationException("broken"));

            var result = Sync(SyncRequest.SyncRatingsRequest(Guid.NewGuid()));

            Assert.AreEqual(SynchronizationErrorCode.GeneralError, result.Match(_ => (SynchronizationErrorCode?)null, e => e.ErrorCode));
            connection.Verify(c => c.Logout());
        }

        [Test]
        public void Offline_GivesNoNetwork_WithoutConnecting()
        {
            connectivity.Setup(c => c.IsConnected).Returns(false);

            var result = Sync(SyncRequest.SyncRatingsRequest(Guid.NewGuid()));

            Assert.IsTrue(result.Match(_ => false, e => e.IsNoNetworkError));
            connectionFactory.Verify(f => f.CreateCore(), Times.Never);
        }

        [Test]
        public void NobodySignedIn_SyncsNothing_WithoutConnecting()
        {
            appConfig.Setup(c => c.IsUserLoggedIn).Returns(false);
            var requestId = Guid.NewGuid();

            var result = Sync(SyncRequest.SyncRatingsRequest(requestId));

            Assert.AreEqual(requestId, result.ValueOrFailure());
            connectionFactory.Verify(f => f.CreateCore(), Times.Never);
        }
    }
}
