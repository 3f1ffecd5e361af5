/*
 * Base class for platform push handling: it receives tokens and messages from a platform subclass
 * and turns them into registration and notification work. The constructor resolves its
 * dependencies and starts AppCenter and Sentry. Init must run first; it sets _isInitialized and
 * then either resends a pending token or asks the subclass for a new one. Each incoming token is
 * filtered by IsValidToken and saved as pending. It is then stored locally when the device is
 * activated, or registered on the push server first, and the pending token is cleared only once
 * the settings write succeeds. Incoming messages pass the same token filter and are then
 * validated, shown or logged as invalid.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Ralmetra.Api.Auth.Model;
using Ralmetra.Core.Comm.Push;
using Ralmetra.Core.Comm.Push.Client;
using Ralmetra.Core.Comm.Push.Content;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Extensions;
using Ralmetra.Log;
using Ralmetra.Mobile.Analytics;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Common.Helpers;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Properties;
using Optional;
using Optional.Unsafe;
using AppCenter = Microsoft.AppCenter.AppCenter;
using IDeviceInfo = Ralmetra.Mobile.Common.IDeviceInfo;

namespace Ralmetra.Push;

public abstract class PushService : IPushService
{
    private readonly IPushMessageValidator _messageValidator;
    /// <summary>
    /// Cleared on every Init so that repeated calls do not stack duplicate server-address
    /// subscriptions.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = new();

    /// <summary>
    /// Set only inside Init's deferred block; TrySendPendingToken silently returns before that,
    /// while the other token methods throw.
    /// </summary>
    private bool _isInitialized;

    protected PushService(IContainer container)
    {
        if (container == null)
            throw new ArgumentNullException(nameof(container));

        _messageValidator = container.Resolve<IPushMessageValidator>();
        Properties = container.Resolve<IPushProperties>();
        AnalyticsClient = container.Resolve<IAnalyticsClient>();
        DeviceInfo = container.Resolve<IDeviceInfo>();
        PlatformInfo = container.Resolve<IPlatformInfo>();
        TelephonyManager = container.Resolve<ITelephonyManager>();
        NotificationService = container.Resolve<IPushNotificationService>();
        InitAppCenter();
        // Must follow the Properties assignment, because InitSentry reads the user name from it.
        InitSentry(container);
    }

    /// <summary>
    /// AppCenter is started only when an app id is configured.
    /// </summary>
    private static void InitAppCenter() => AppConstants.AppCenterId.MatchSome(appId =>
    {
        AppCenter.Start(appId, typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
    });

    private void InitSentry(IContainer container)
    {
        container.Resolve<ISentryLogService>().Init();
        SentryLogService.SetUserId(Properties.UserName.ValueOr(Consts.AnonymousUserName));
    }

    private IPushProperties Properties { get; }
    private Option<string> PushRegistrationId => Properties.PushRegistrationId;

    protected IAnalyticsClient AnalyticsClient { get; }

    protected IDeviceInfo DeviceInfo { get; }

    protected IPlatformInfo PlatformInfo { get; }

    protected ITelephonyManager TelephonyManager { get; }

    protected IPushNotificationService NotificationService { get; }

    /// <summary>
    /// A blank or whitespace server address yields None, so no server registration is attempted
    /// until a real address is set.
    /// </summary>
    private Option<string> GetPushServiceBaseUrl() => Properties.ServerAddress.Filter(x => !string.IsNullOrWhiteSpace(x)).Map(x => $"https://{x}/svc/push/");

    /// <summary>
    /// Called during Init before the initialized flag is set, so overrides must not rely on the
    /// token paths yet.
    /// </summary>
    protected abstract void OnInit();
    /// <summary>
    /// Called from TryRestoreToken only when settings hold no saved registration id.
    /// </summary>
    protected abstract void RetrieveInstanceId();

    public void Init()
    {
        this.LogDebug("Init started");
        ObservableFactory.CreateUnit(() =>
            {
                // Disposes subscriptions left over from an earlier Init before subscribing again.
                _subscriptions.Clear();
                InitSubscriptions();

                OnInit();
                // Has to be set before the next line, because TryRestoreToken throws without it.
                _isInitialized = true;

                Properties.PendingToken.Match(_ => TrySendPendingToken(), TryRestoreToken);
            }
        ).RunInUIObserveOnUI().Subscribe();
    }

    /// <summary>
    /// Each change of the configured server address retries the pending token, so a token that
    /// waited for an address is sent once one appears.
    /// </summary>
    private void InitSubscriptions() => IoCContainer.Instance.Resolve<IRealmFactory>().GetRealmRepository<ISettingsRepository>(RealmHolder.Instance).AppConfig.ObserveForChange(x => x.ServerAddress)
        .Subscribe(_ => TrySendPendingToken())
        .DisposeWith(_subscriptions);

    /// <summary>
    /// Same filtering and sending path as OnNewToken, exposed to subclasses.
    /// </summary>
    protected void OnRetrievedToken(string token, PushTokenType tokenType)
    {
        this.LogDebug($"{nameof(OnRetrievedToken)} {nameof(tokenType)}={tokenType}");

        if (!IsValidToken(tokenType))
        {
            this.LogDebug("OnRetrievedToken token discarded");
            return;
        }

        TrySendToken(token, tokenType);
    }

    public void OnNewToken(string token, PushTokenType tokenType)
    {
        this.LogDebug($"{nameof(OnNewToken)} {nameof(tokenType)}={tokenType}");

        if (!IsValidToken(tokenType))
        {
            this.LogDebug("OnNewToken token discarded");
            return;
        }

        TrySendToken(token, tokenType);
    }

    /// <summary>
    /// Msal tokens count only on devices that report IsGalvorioMsOnly. Once a registration id exists,
    /// only tokens or messages of the registered type are accepted; before that, any type is.
    /// </summary>
    private bool IsValidToken(PushTokenType tokenType)
    {
        // Msal tokens are discarded on devices that do not report IsGalvorioMsOnly.
        if (tokenType == PushTokenType.Msal && !DeviceInfo.IsGalvorioMsOnly())
            return false;

        // No registration id gives true. With an id, the token type must equal the stored
        // registration type, and a missing stored type gives false.
        return Properties.PushRegistrationId.Map(_ =>
        {
            return Properties.PushRegistrationType.Map(tt => tt == tokenType).ValueOr(false);
        }).ValueOr(true);
    }

    private void HandleRunSync(Message message, PushTokenType tokenType)
    {
        PushEvents.SyncRequested.Publish();

        AnalyticsClient.LogEvent(new AnalyticsEvents.PushReceived(ReceivedPushStatus.SyncRequested, PushRegistrationId, message.ActionType.ToString(), message.ActionParam, tokenType));
    }

    private void HandleInvalidMessage(PushRejection pushRejection, Message message, PushTokenType tokenType)
    {
        AnalyticsClient.LogEvent(new AnalyticsEvents.PushReceived(ReceivedPushStatus.Invalid, PushRegistrationId, message, pushRejection.Some(), tokenType));
    }

    private void TryRestoreToken()
    {
        this.LogDebug("TryRestoreToken started");

        if (!_isInitialized)
            throw new InvalidOperationException("Init not called");

        // Reads the saved registration id from settings rather than from Properties.
        IoCContainer.Instance.Resolve<ISettingsReader>().GetSettings(x => x.PushRegistrationId).MatchNone(RetrieveInstanceId);
    }

    private void TrySendToken(string token, PushTokenType tokenType)
    {
        // Saving the token as pending first means that a missing address or a failed send leaves
        // it available for the next retry.
        Properties.SetPendingToken(token, tokenType);
        TrySendPendingToken();
    }

    private void TrySendPendingToken()
    {
        this.LogDebug("TrySendPendingToken started");

        if (!_isInitialized)
        {
            this.LogDebug("TrySendPendingToken Init not called");
            return;
        }

        // Runs only with the pending token, its type and the activation flag combined; an
        // activated device stores the registration locally and requests a sync without contacting
        // the server.
        Properties.PendingToken.Merge(Properties.PendingTokenType, Properties.IsActivated).MatchSome(x =>
        {
            var (token, tokenType, isActivated) = x;
            if (isActivated)
            {
                this.LogDebug("TrySendPendingToken storing token");
                StorePushRegistration(token, tokenType);
                PushEvents.SyncRequested.Publish();
                return;
            }

            // The async lambda is not awaited, so this method logs "finished" before the server
            // call completes; RegisterTokenOnServer catches its own failures.
            GetPushServiceBaseUrl().MatchSome(async url =>
                {
                    this.LogDebug("TrySendPendingToken registering token on server");
                    await RegisterTokenOnServer(token, tokenType, url);
                }
            );
        });

        this.LogDebug("TrySendPendingToken finished");
    }

    private void StorePushRegistration(string token, PushTokenType tokenType)
    {
        this.LogDebug("StorePushRegistration started");

        if (!_isInitialized)
            throw new InvalidOperationException("Init not called");

        // The pending token is cleared only after the settings write succeeds; on error it is
        // logged and kept for a later retry.
        ObservableFactory.CreateUnit(() => { IoCContainer.Instance.Resolve<ISettingsWriter>().WriteSettings(appConfig => { appConfig.UpdatePushRegistration(token, tokenType); }); }).Subscribe(
            _ => Properties.ClearPendingToken(),
            e => this.LogReport(e, "StorePushRegistration exception")
        );
    }

    public void OnMessageReceived(Message message, PushTokenType tokenType)
    {
        if (message == null)
            throw new ArgumentNullException(nameof(message));

        this.LogDebug($"{nameof(OnMessageReceived)} {nameof(tokenType)}={tokenType} {nameof(message.ActionType)}={message.ActionType}");

        if (!IsValidToken(tokenType))
        {
            this.LogDebug("OnMessageReceived message discarded");
            return;
        }

        // RunSync goes straight to sync handling and never reaches the validator or the
        // notification service.
        if (message.ActionType == PushAction.RunSync)
        {
            HandleRunSync(message, tokenType);
            return;
        }

        // Some means a rejection, which is logged to analytics; None means the message passed and
        // is shown.
        _messageValidator.Validate(message).Match(
            result =>
            {
                HandleInvalidMessage(result, message, tokenType);
            },
            () =>
            {
                NotificationService.Show(message, tokenType);
            }
        );
    }

    private async Task RegisterTokenOnServer(string token, PushTokenType tokenType, string serviceBaseUrl)
    {
        if (!_isInitialized)
            throw new InvalidOperationException("Init not called");

        var client = GetRegistrationClient(serviceBaseUrl);
        try
        {
            var isMsal = tokenType == PushTokenType.Msal;
            // The OS value sent depends on whether the token is Msal.
            await ((IPushRegistration)client).RegisterAsync(new PushRegistration(token, PlatformInfo.Os.ToDeviceOs(isMsal), PlatformInfo.DeviceKind));

            this.LogDebug("RegisterTokenOnServer token sent");
            // Runs inside the try block, so its exception for a missing Init is logged here rather
            // than propagated.
            StorePushRegistration(token, tokenType);
            PushEvents.TokenStatusEvent.Publish(true);
        }
        catch (Exception e)
        {
            // Any failure is only logged; the token stays pending and TokenStatusEvent is not
            // published.
            this.LogReport(e, "RegisterTokenOnServer exception");
        }
    }

    /// <summary>
    /// Virtual so that a subclass can supply a different client for the given base URL.
    /// </summary>
    protected virtual RegistrationClient GetRegistrationClient(string serviceBaseUrl) => new(serviceBaseUrl);
}
