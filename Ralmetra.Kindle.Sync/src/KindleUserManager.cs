/*
 * Handles the Kindle user account: activating a device, checking a login, reporting activation
 * status and logging out. Activation and login checks first test connectivity and then call the
 * core connection. Each hands the response to the Unlimited manager before returning it, and maps
 * failures to typed errors through KindleRequestHandler. Logout goes through the same
 * single-request handler used for transfers, with its own lock and progress stream. It waits for
 * sync and transfer to go idle, stops both downloaders, runs the logout workflow and publishes
 * UserLoggedOut.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using System.Threading.Tasks;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Db;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Extensions;
using Ralmetra.Kindle.Domain;
using Ralmetra.Kindle.Domain.Events;
using Ralmetra.Kindle.Domain.Exceptions;
using Ralmetra.Kindle.Domain.Extensions;
using Ralmetra.Kindle.Sync.Connection;
using Ralmetra.Kindle.Sync.Download.Cover;
using Ralmetra.Kindle.Sync.Download.Publication;
using Ralmetra.Kindle.Sync.Errors;
using Ralmetra.Mobile.IoC;
using Optional;

namespace Ralmetra.Kindle.Sync
{
    public class KindleUserManager : IKindleUserManager
    {
        private readonly IAppConfigProvider _appConfigProvider;
        private readonly IKindleConnectivity _connectivity;
        private readonly IKindleConnectionFactory _connectionFactory;
        private readonly IKindleRealmFactory _kindleRealmFactory;
        private readonly IKindleUnlimitedManager _kindleUnlimitedManager;

        /// <summary>
        /// Volatile because it is read as the in-progress check and written by the handler's
        /// setter, which may run on other threads.
        /// </summary>
        private volatile bool _logoutInProgress;
        private readonly object _syncLock = new ();
        /// <summary>
        /// Starts at false and replays the latest value to new subscribers, the same way
        /// IsTransferring does.
        /// </summary>
        private readonly ISubject<bool> _logoutStream = new BehaviorSubject<bool>(false);

        public KindleUserManager(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _appConfigProvider = container.Resolve<IAppConfigProvider>();
            _connectionFactory = container.Resolve<IKindleConnectionFactory>();
            _connectivity = container.Resolve<IKindleConnectivity>();
            _kindleRealmFactory = container.Resolve<IKindleRealmFactory>();
            _kindleUnlimitedManager = container.Resolve<IKindleUnlimitedManager>();
        }

        public IObservable<bool> LogoutInProgress => _logoutStream.AsObservable();

        public Option<ActivationUnlimitedResponse, DeviceActivationError> ActivateKindleDevice(
            KindleDeviceSerialNumber serialNumber, string login, string password)
        {
            if (serialNumber == null)
            {
                throw new ArgumentNullException(nameof(serialNumber));
            }
            
            if (string.IsNullOrEmpty(login))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(login));
            }

            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(password));
            }

            // With no network, the core is never created and the result is NoNetworkAvailable.
            // Protocol exceptions become ProtocolError, and other failures become GeneralError.
            return KindleRequestHandler.HandleProtocolError(
                () => _connectivity.IsConnected
                    ? InternalActivateKindleDevice(serialNumber, login, password).Some<ActivationUnlimitedResponse, DeviceActivationError>()
                    : Option.None<ActivationUnlimitedResponse, DeviceActivationError>(DeviceActivationError.NoNetworkAvailable),
                DeviceActivationError.ProtocolError,
                DeviceActivationError.GeneralError);
        }

        private ActivationUnlimitedResponse InternalActivateKindleDevice(KindleDeviceSerialNumber serialNumber, string login, string password)
        {
            using (var core = _connectionFactory.CreateCore())
            {
                var loginBytes = Encoding.UTF8.GetBytes(login);
                var paswordBytes = Encoding.UTF8.GetBytes(password);
                var deviceIdBytes = GetKindleDeviceId(serialNumber);

                this.LogDebug($"{nameof(InternalActivateKindleDevice)} activating device");
                var response = core.ActivateDevice(loginBytes, paswordBytes, deviceIdBytes);
                // The response is stored through the Unlimited manager before being returned, so
                // the repository reflects the activation result even if the caller ignores it.
                _kindleUnlimitedManager.ProcessUnlimitedResponse(response);
                return response;
            }
        }

        private static byte[] GetKindleDeviceId(KindleDeviceSerialNumber serialNumber)
        {
            // The serial number is interpolated between fixed segments and encoded as UTF-8.
            // Example: serial text ABC gives the bytes of "Kindle||Kindle||ABC||Kindle".
            return Encoding.UTF8.GetBytes($"Kindle||Kindle||{serialNumber}||Kindle");
        }

        public Option<LoginUnlimitedResponse, KindleCheckLoginErrorCode> CheckLogin(string login, string password)
        {
            if (string.IsNullOrEmpty(login))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(login));
            }

            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentException("Value cannot be null or empty.", nameof(password));
            }

            return KindleRequestHandler
                .HandleProtocolError(
                    () => _connectivity.IsConnected
                        ? InternalCheckLogin(login, password).Some<LoginUnlimitedResponse, KindleCheckLoginErrorCode>()
                        : Option.None<LoginUnlimitedResponse, KindleCheckLoginErrorCode>(
                            KindleCheckLoginErrorCode.NoNetworkAvailable),
                    e => e.IsWrongPasswordError()
                        ? KindleCheckLoginErrorCode.WrongPassword
                        : KindleCheckLoginErrorCode.ProtocolError,
                    _ => KindleCheckLoginErrorCode.GeneralError);
        }

        public bool IsDeviceActivated()
        {
            var isConfigActivated = _kindleRealmFactory.UseRepository<IKindleSettingsRepository, bool>(
                repository => repository.KindleConfig.IsActivated());
            // Both sources must agree. Activation stored in the Kindle settings alone, without the
            // app configuration flag, returns false.
            return _appConfigProvider.IsActivated && isConfigActivated;

        }

        private LoginUnlimitedResponse InternalCheckLogin(string login, string password)
        {
            using (var core = _connectionFactory.CreateCore())
            {
                var request = new LoginWithoutDeviceRequest { Password = password, User = login };
                var response = core.CheckLogin(request);
                _kindleUnlimitedManager.ProcessUnlimitedResponse(response);
                return response;
            }
        }

        public IObservable<Option<Unit, KindleLogoutError>> Logout()
        {
            this.LogDebug("Logout started");
            // A second Logout while one is running gets AlreadyInProgress through the shared
            // handler, in the same way a second Transfer is refused.
            return KindleRequestHandler.HandleSingleRequestWithNotification(_syncLock,
                () => _logoutInProgress,
                inProgress =>
                {
                    _logoutInProgress = inProgress;
                    _logoutStream.OnNext(inProgress);
                },
                () => KindleLogoutError.AlreadyInProgress,
                DoLogout);
        }

        private async Task<Option<Unit, KindleLogoutError>> DoLogout()
        {
            this.LogDebug("DoLogout observable started");

            return await KindleRequestHandler.HandleGeneralError(
                 async () =>
                 {
                     this.LogDebug("DoLogout waiting for semaphore");
                     // Services are resolved from the global container at call time, not in the
                     // constructor. Each FirstAsync waits for the first false value, and because
                     // IsTransferring replays its current value, that wait ends at once when no
                     // transfer is running.
                     await IoCContainer.Instance.Resolve<IKindleSyncManager>().IsSynchronizing.FirstAsync(x => !x);
                     await IoCContainer.Instance.Resolve<IKindleTransferManager>().IsTransferring.FirstAsync(x => !x);

                     // Both downloaders are stopped before the logout workflow runs. Only the
                     // publication downloader's stop is awaited.
                     IoCContainer.Instance.Resolve<IKindleCoverDownloadService>().StopDownload();
                     await IoCContainer.Instance.Resolve<IKindlePublicationDownloadService>().StopDownload();

                     // UserLoggedOut is published only after the workflow returns. An exception at
                     // any earlier step skips it and goes to HandleLogoutError.
                     IoCContainer.Instance.Resolve<IKindleLogoutWorkflow>().Logout();

                     KindleDomainEvents.UserLoggedOut.Publish();
                     this.LogDebug("DoLogout observable finished");
                     return Unit.Default.Some<Unit, KindleLogoutError>();
                 }, HandleLogoutError);
        }

        /// <summary>
        /// Wraps the exception in a KindleLogoutException for the report log, then returns a
        /// GeneralError that carries the original exception.
        /// </summary>
        private KindleLogoutError HandleLogoutError(Exception e)
        {
            this.LogReport(new KindleLogoutException(e), "DoLogout exception");
            return KindleLogoutError.GeneralError(e);
        }
    }
}
