/*
 * Asks the catalogue service to recycle a device and reports the outcome as an Option: Some(Unit)
 * on success, None with a KindleRecycleDeviceError otherwise. Recycle runs through
 * KindleRequestHandler, so only one recycle runs at a time and a concurrent call gets
 * AlreadyInProgress without sending anything. DoRecycle(long) turns any exception into
 * ProtocolError or GeneralError. DoRecycle(Realm, long) checks activation, sends the request with
 * the stored credentials and maps the returned status.
 */
using System;
using System.Reactive;
using Ralmetra.Core.Comm.Http.Unlimited;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Extensions;
using Ralmetra.Kindle.Sync.Connection;
using Ralmetra.Kindle.Sync.Errors;
using Ralmetra.Mobile.IoC;
using Optional;
using Optional.Unsafe;
using Realms;

namespace Ralmetra.Kindle.Sync
{
    public class KindleDeviceManager : IKindleDeviceManager
    {
        private readonly IKindleConnectionFactory _connectionFactory;
        private readonly IKindleConnectionSettings _connectionSettings;
        private readonly IKindleRealmFactory _kindleRealmFactory;
        private readonly IAppConfigProvider _appConfigProvider;

        /// <summary>
        /// The lock and flag work together: the flag is set to true under the lock before the
        /// request starts and cleared under it once the result arrives or the request fails.
        /// </summary>
        private readonly object _recycleSync = new();
        private volatile bool _recycleInProgress;

        public KindleDeviceManager(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _connectionFactory = container.Resolve<IKindleConnectionFactory>();
            _connectionSettings = container.Resolve<IKindleConnectionSettings>();
            _kindleRealmFactory = container.Resolve<IKindleRealmFactory>();
            _appConfigProvider = container.Resolve<IAppConfigProvider>();
        }

        public System.IObservable<Option<Unit, KindleRecycleDeviceError>> Recycle(long deviceId)
        {
            this.LogDebug("Recycle started");

            return KindleRequestHandler
                .HandleSingleRequestWithNotification(
                    _recycleSync,
                    () => _recycleInProgress,
                    inProgress => _recycleInProgress = inProgress,
                    () => KindleRecycleDeviceError.AlreadyInProgress,
                    () => DoRecycle(deviceId));
        }

        private Option<Unit, KindleRecycleDeviceError> DoRecycle(long deviceId)
        {
            // Wrapping the realm call here means an exception from opening the realm or from the
            // request becomes an error value instead of an observable error.
            return KindleRequestHandler
                .HandleProtocolError(
                    () => _kindleRealmFactory.WithRealm(realm => DoRecycle(realm, deviceId)),
                    KindleRecycleDeviceError.ProtocolError,
                    KindleRecycleDeviceError.GeneralError);
        }

        private Option<Unit, KindleRecycleDeviceError> DoRecycle(Realm kindleRealm, long deviceId)
        {
            // Checked before the credentials are read, since ValueOrFailure throws on an empty
            // option; such a throw would still surface as GeneralError through the handler above.
            if (!_appConfigProvider.IsActivated)
            {
                return Option.None<Unit, KindleRecycleDeviceError>(KindleRecycleDeviceError.DeviceIsNotActivated);
            }

            var recycleReq = new RecycleDeviceReq(_connectionSettings.CatalogueServiceUrl)
            {
                DeviceId = deviceId,
                Password = _appConfigProvider.Password.ValueOrFailure(),
                UserName = _appConfigProvider.UserName.ValueOrFailure()
            };

            var response = _connectionFactory.CreateCatalogue().SendNew<RecycleResponse>(recycleReq, Core.Comm.Client.Http.CatalogueConnection.UseSsl);

            this.LogDebug($"{nameof(DoRecycle)} recycle result {nameof(response.Status)}={response.Status} {nameof(response.RecyclesLeft)}={response.RecyclesLeft}");

            // Any status other than OK becomes a RecycleError carrying that status; RecyclesLeft
            // is only logged and never decides the outcome.
            if (response.Status != RecycleRequestOutcome.OK)
            {
                return Option.None<Unit, KindleRecycleDeviceError>(KindleRecycleDeviceError.RecycleError(response.Status));
            }

            return Option.Some<Unit, KindleRecycleDeviceError>(Unit.Default);
        }
    }
}
