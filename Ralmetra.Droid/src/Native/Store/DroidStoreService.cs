/*
 * Drives Google Play subscription purchasing for the store screen: loading the package list,
 * launching the purchase flow, restoring an existing purchase and registering it with the backend.
 * The public calls LoadActivePackages, Buy and RestoreSubscription only push onto subjects, and
 * the constructor subscribes async handlers to them. Three AutoResetEvents let one load, one
 * purchase and one restore run at a time. Results go out as StoreEvents and EventsHub publications
 * rather than return values. A purchase started by StartTransaction finishes in OnPurchaseUpdate,
 * which registers the purchase with the backend, acknowledges it and releases the transaction
 * lock; StopObservation clears the billing client, deferring while a purchase or restore is still
 * running.
 */
using Android.BillingClient.Api;
using Ralmetra.Core.Comm.Http;
using Ralmetra.Core.Comm.Http.Unlimited;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited.Management;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Droid.Exceptions;
using Ralmetra.Events.Store;
using Ralmetra.Exceptions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Db.Unlimited;
using Ralmetra.Mobile.Db.Unlimited.Models;
using Ralmetra.Mobile.Domain.Extensions;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Mobile.Sync.Errors;
using Ralmetra.Mobile.Sync.Extensions;
using Ralmetra.Store;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.Results;
using Ralmetra.Droid.Extensions;
using Ralmetra.Mobile.IoC;
using Ralmetra.SignIn;
using Newtonsoft.Json;
using Optional;
using Optional.Linq;
using Optional.Unsafe;
using Prism.Navigation;
using Xamarin.Essentials;

namespace Ralmetra.Droid.Native.Store
{
    public class DroidStoreService : IStoreService
    {
        /// <summary>
        /// Written into the hardware data's Manufacturer field in the constructor for Google Play
        /// installs, so it is sent with the ActiveStoreResponse request in LoadPackages.
        /// </summary>
        private const string InstalledFromGpParam = "android_gp";
        /// <summary>
        /// Milliseconds LoadPackages waits before asking for the web price list when the backend
        /// reports no native price list.
        /// </summary>
        private const int OpenPriceListDelay = 500;

        /// <summary>
        /// Fed by Buy, LoadActivePackages and RestoreSubscription; the constructor subscribes the
        /// handlers that do the work, so the public methods return at once.
        /// </summary>
        private readonly ISubject<StorePackage> _transactionRequest = new Subject<StorePackage>();
        private readonly ISubject<Unit> _loadPackagesRequests = new Subject<Unit>();
        private readonly ISubject<Unit> _restoreRequests = new Subject<Unit>();

        private readonly IConnectionFactory _connectionFactory;
        private readonly IConnectivity _connectivity;

        /// <summary>
        /// Each event starts signalled, so the first WaitOne passes and resets it, and the next
        /// caller blocks until the matching Set. The transaction event is set in
        /// UnlockTransactionEvent, the load event by the AvailableProductResultReceived subscriber
        /// or the web price list branch, and the restore event in OnRestoreFinish.
        /// </summary>
        private readonly AutoResetEvent _transactionEvent = new AutoResetEvent(true);
        private readonly AutoResetEvent _loadPackagesEvent = new AutoResetEvent(true);
        private readonly AutoResetEvent _restoreEvent = new AutoResetEvent(true);

        private readonly ISettingsReader _settingsReader;
        private readonly IDialogService _dialogService;
        private readonly HardwareData _hardwareData;
        private readonly IUnlimitedManager _unlimitedManager;
        private readonly ITrialValidator _trialValidator;
        private readonly IUserManager _userManager;
        private readonly IRealmFactory _realmFactory;
        private readonly Ralmetra.Navigation.IAppNavigationService _navigationService;

        /// <summary>
        /// Local purchase state; as a BehaviorSubject it hands false to its constructor subscriber
        /// at once, so IsTransactionInProgress starts false.
        /// </summary>
        private readonly ISubject<bool> _transactionInProgressSubject = new BehaviorSubject<bool>(false);
        /// <summary>
        /// Guards _isObserving and _stopObservingAfterProcessing in ObserveTransactionQueue and
        /// StopObservation.
        /// </summary>
        private readonly object _observeSync = new object();
        /// <summary>
        /// Packages from the latest AvailableProductResultReceived; LoadPackages republishes them
        /// while a purchase is running instead of querying again.
        /// </summary>
        private IEnumerable<StorePackage> _lastKnownPackages = Enumerable.Empty<StorePackage>();
        private bool _isObserving = false;
        /// <summary>
        /// Set when StopObservation is called during a purchase or restore; the transaction state
        /// subscriber and OnRestoreFinish check it and retry the stop once that work ends.
        /// </summary>
        private bool _stopObservingAfterProcessing = false;

        public DroidStoreService(IContainer container)
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));

            _connectionFactory = container.Resolve<IConnectionFactory>();
            _realmFactory = container.Resolve<IRealmFactory>();
            _connectivity = container.Resolve<IConnectivity>();
            _settingsReader = container.Resolve<ISettingsReader>();
            _dialogService = container.Resolve<IDialogService>();
            _unlimitedManager = container.Resolve<IUnlimitedManager>();
            _userManager = container.Resolve<IUserManager>();
            _navigationService = container.Resolve<Ralmetra.Navigation.IAppNavigationService>();
            _trialValidator = container.Resolve<ITrialValidator>();
            var platformInfo = container.Resolve<IPlatformInfo>();
            _hardwareData = platformInfo.HardwareInfo;
            // Google Play installs overwrite the resolved hardware data's Manufacturer with
            // InstalledFromGpParam before it is used in requests.
            if (platformInfo.IsGooglePlayDistribution)
            {
                _hardwareData.Manufacturer = InstalledFromGpParam;
            }

            _loadPackagesRequests.ObserveOnTask().Subscribe(async _ => await LoadPackages());
            // Every package result, success or error, both refreshes the cache and releases
            // _loadPackagesEvent; this is how a load blocked in LoadPackages is let through after
            // each publish.
            EventsHub.EventsStream<StoreEvents.AvailableProductResultReceived>().Subscribe(packagesResult =>
            {
                _lastKnownPackages = packagesResult.Result.Bind(packages => packages);
                _loadPackagesEvent.Set();
            });
            // The published TransactionProcessing flag is true when either the
            // InitialTransactionProcessing event or the local subject says true; StartWith(false)
            // lets CombineLatest emit before any initial event arrives. Example: initial true with
            // local false publishes true, then initial false with local false publishes false.
            EventsHub.EventsStream<StoreEvents.InitialTransactionProcessing>()
                .Select(x => x.InProgress)
                .StartWith(false)
                .CombineLatest(_transactionInProgressSubject, (lhs, rhs) => lhs || rhs)
                .Subscribe(StoreEvents.TransactionProcessing.Publish);
            _transactionRequest.ObserveOnTask().Subscribe(async request => await StartTransaction(request));
            // Mirrors the subject into IsTransactionInProgress and carries out a deferred
            // StopObservation as soon as a purchase ends.
            _transactionInProgressSubject.Subscribe(state =>
            {
                IsTransactionInProgress = state;
                if (_stopObservingAfterProcessing && !IsTransactionInProgress)
                {
                    StopObservation();
                }
            });
            _restoreRequests.ObserveOnTask().Subscribe(async _ => await TryToRestoreSubscription());
            // Purchase updates from Google Play, which arrive after LaunchBillingFlow, are routed
            // to OnPurchaseUpdate.
            GpBillingClient.SetupHandler(OnPurchaseUpdate);
        }

        private async Task LoadPackages()
        {
            this.LogDebug($"{nameof(LoadPackages)} start");
            // Blocks until the previous load's result has gone out; each exit below either
            // publishes AvailableProductResultReceived, whose constructor subscriber calls Set, or
            // calls Set itself.
            _loadPackagesEvent.WaitOne();
            try
            {
                var connectionResult = await GpBillingClient.Connect();

                // resultOption holds a value only when Connect failed with BillingUnavailable, so
                // subscriptionNotSupported is false exactly in that case and StoreUnavailable is
                // published.
                var resultOption = connectionResult.GetError().Where(x => x == BillingResponseCode.BillingUnavailable);
                var subscriptionNotSupported = resultOption.Match(_ => false, () => true);
                if (!subscriptionNotSupported)
                {
                    StoreEvents.AvailableProductResultReceived.Publish(
                        Option.None<IEnumerable<StorePackage>, StoreErrorResponse>(
                        StoreErrorResponse.StoreUnavailable()));
                    return;
                }

                if (!GpBillingClient.IsConnected)
                {
                    StoreEvents.AvailableProductResultReceived.Publish(
                        Option.None<IEnumerable<StorePackage>, StoreErrorResponse>(
                            StoreErrorResponse.GeneralError()));
                    return;
                }

                var canMakePayments = await CanMakePayments();
                if (!canMakePayments)
                {
                    StoreEvents.AvailableProductResultReceived.Publish(
                        Option.None<IEnumerable<StorePackage>, StoreErrorResponse>(
                            StoreErrorResponse.CannotMakePayments()));
                    return;
                }

                // While a purchase is running the cached list is republished through ToEither,
                // with NoAvailablePackages as the error side, avoiding a new backend and Play
                // query.
                if (IsTransactionInProgress)
                {
                    var gpPackages = _lastKnownPackages
                        .ToEither(StoreErrorResponse.NoAvailablePackages);
                    StoreEvents.AvailableProductResultReceived.Publish(gpPackages);
                    return;
                }

                if (!_connectivity.IsConnected)
                {
                    StoreEvents.AvailableProductResultReceived.Publish(
                        Option.None<IEnumerable<StorePackage>, StoreErrorResponse>(
                            StoreErrorResponse.NoNetwork()));
                    return;
                }

                // The backend decides whether this device uses the native list; the hardware data
                // sent includes the Google Play marker set in the constructor.
                var activeStoreResponse = _connectionFactory.WithCatalogueConnection(connection => connection.ActiveStoreResponse(_hardwareData));
                // With no native price list, the web price list is requested after a short delay;
                // nothing is published on this path, so the load event is set directly.
                if (!activeStoreResponse.NativePriceList)
                {
                    await Task.Delay(OpenPriceListDelay);
                    StoreEvents.WebPriceListViewRequested.Publish();
                    _loadPackagesEvent.Set();
                    return;
                }
                var packages = activeStoreResponse.Items.ToList();
                if (packages.IsEmpty())
                {
                    StoreEvents.AvailableProductResultReceived.Publish(
                        Option.None<IEnumerable<StorePackage>, StoreErrorResponse>(
                            StoreErrorResponse.NoAvailablePackages()));
                    return;
                }
                // FetchSkuFromGp publishes the outcome itself; exceptions thrown from it fall into
                // the catches below.
                await FetchSkuFromGp(packages);
            }
            catch (HttpException he)
            {
                HandleHttpException(he);
            }
            catch (Exception e)
            {
                HandleGeneralError(e);
            }

            this.LogDebug($"{nameof(LoadPackages)} end");
        }

        /// <summary>
        /// Any other exception in LoadPackages is logged and published as a general error, which
        /// also releases the load lock.
        /// </summary>
        private void HandleGeneralError(Exception e)
        {
            this.LogWarning("LoadPackages", e);
            StoreEvents.AvailableProductResultReceived.Publish(
                Option.None<IEnumerable<StorePackage>, StoreErrorResponse>(
                    StoreErrorResponse.GeneralError()));
        }

        /// <summary>
        /// HTTP failures become a maintenance error when the exception reports maintenance,
        /// otherwise a general error.
        /// </summary>
        private void HandleHttpException(HttpException he)
        {
            this.LogWarning("LoadPackages", he);
            StoreEvents.AvailableProductResultReceived.Publish(
                Option.None<IEnumerable<StorePackage>, StoreErrorResponse>(he.IsMaintenanceError()
                    ? StoreErrorResponse.MaintenanceOnServerError(he)
                    : StoreErrorResponse.GeneralError()));
        }

        private async Task FetchSkuFromGp(IEnumerable<UnlPacketData> packages)
        {
            // Keyed by PacketId, which is matched against the Play SKU id; duplicate PacketIds
            // make ToDictionary throw ArgumentException, which LoadPackages publishes as a general
            // error.
            var backendPackages = packages.ToDictionary(p => p.PacketId, p => p);
            var requestResult = await GpBillingClient.WithConnectedClient(async client =>
            {
                // One request queries subscription SKU details for every backend packet id.
                var queryParams = SkuDetailsParams.NewBuilder()
                    .SetType(BillingClient.SkuType.Subs)
                    .SetSkusList(backendPackages.Values.Select(p => p.PacketId).ToArray())
                    .Build();

                var response = await client.QuerySkuDetailsAsync(queryParams);
                if (response.Result.ResponseCode != BillingResponseCode.Ok)
                {
                    StoreEvents.AvailableProductResultReceived.Publish(
                        Option.None<IEnumerable<StorePackage>, StoreErrorResponse>(
                            StoreErrorResponse.GeneralError()));
                    return;
                }

                if (response.SkuDetails.IsEmpty())
                {
                    StoreEvents.AvailableProductResultReceived.Publish(
                        Option.None<IEnumerable<StorePackage>, StoreErrorResponse>(
                            StoreErrorResponse.NoAvailablePackages()));
                    return;
                }

                // Only SKUs the backend listed are kept, each paired with its backend data and the
                // user's trial eligibility. Example: backend packets A and B with Play returning A
                // and C gives one package, A.
                var droidPackages = response.SkuDetails
                    .Where(p => backendPackages.ContainsKey(p.Sku))
                    .Select(p => StorePackageFactory.Create(p, backendPackages[p.Sku], _trialValidator.IsUserEligibleForTrial()))
                    .ToList();

                StoreEvents.AvailableProductResultReceived.Publish(Option.Some<IEnumerable<StorePackage>, StoreErrorResponse>(droidPackages));
            });
            // A false result is published as a general error, so the waiting load is still
            // released.
            if (!requestResult)
            {
                StoreEvents.AvailableProductResultReceived.Publish(
                    Option.None<IEnumerable<StorePackage>, StoreErrorResponse>(
                        StoreErrorResponse.GeneralError()));
            }
        }

        private async Task TryToRestoreSubscription()
        {
            // Skips the request when a restore is already running; the event below also holds back
            // restores queued before the flag was set.
            if (RestoreInProgress)
                return;

            // RestoreProcessing true here is matched by false in OnRestoreFinish, which the
            // finally block always reaches.
            _restoreEvent.WaitOne();
            RestoreInProgress = true;
            StoreEvents.RestoreProcessing.Publish(true);

            try
            {
                await HandleRestore();
            }
            catch (Exception e)
            {
                // Any exception becomes a toast and a reported RestoreSubscriptionException.
                ShowErrorMessage(StringResources.AppStore_GeneralRestoreError);
                this.LogReport(new RestoreSubscriptionException(e.Message, e), "Unable to restore subscription");
            }
            finally
            {
                OnRestoreFinish();
            }
        }

        private async Task HandleRestore()
        {
            var restoreResult = await CheckPurchasesInGooglePlay();

            // Ok is built from the first returned purchase, so the Purchase option holds a value
            // here.
            if (restoreResult.Status == DroidRestoreStatus.Ok)
            {
                var purchase = restoreResult.Purchase.ValueOrFailure();
                // An activated install registers the purchase directly; otherwise the purchase
                // token is first used to sign in.
                if (_settingsReader.GetSettings<bool>(ac => ac.IsActivated))
                {
                    await HandlePurchaseSuccess(purchase);
                }
                else
                {
                    var signIn = await LoginWithToken(purchase);
                    if (signIn.Map(_ => true).ValueOr(false))
                    {
                        // After sign-in the purchase is sent to the backend again only when the
                        // stored unlimited info has no error and access is Revoked; otherwise the
                        // app goes to the dashboard and reports the subscription as started.
                        if (ShouldTryToStartSubscription())
                        {
                            await HandlePurchaseSuccess(purchase);
                        }
                        else
                        {
                            StoreEvents.NavigateToDashboardRequest.Publish();
                            StoreEvents.SubscriptionStarted.Publish();
                        }
                    }
                    else
                    {
                        ShowErrorMessage(StringResources.AppStore_GeneralRestoreError);
                    }
                }
            }
            else
            {
                // Each non-Ok response is built with a message, which ValueOrFailure unwraps.
                HandleRestoreError(restoreResult.Status, restoreResult.ErrorMessage.ValueOrFailure());
            }
        }

        private void HandleRestoreError(DroidRestoreStatus restoreStatus, string errorMessage)
        {
            // Errors, and no purchase for a signed-in user, are shown as a toast; no purchase
            // while signed out, or any other status, asks whether to sign in.
            if (restoreStatus == DroidRestoreStatus.Error ||
                (restoreStatus == DroidRestoreStatus.NoActivePackage && _userManager.IsSignedIn))
            {
                ShowErrorMessage(errorMessage);
            }
            else
            {
                var messageModel = MessageDialogModel.Question(
                    String.Empty,
                    StringResources.AppStore_NoPackageSignIn,
                    StringResources.Login,
                    StringResources.Cancel,
                    false);

                // The dialog runs on the UI thread; choosing Login opens the login view with
                // MainStoreView as source and external-account sign-in disabled.
                _dialogService.ShowMessage(messageModel).RunInUIObserveOnUI()
                    .Subscribe(result =>
                    {
                        if (result == DialogResult.Positive)
                        {
                            var parameters = new NavigationParameters
                            {
                                { "SourceView", "MainStoreView" },
                                { "TargetScreen", AppLoginScreen.Login },
                                { "CanSignInWithExternalAccount", false }
                            };
                            _navigationService.NavigateTo("AppLoginView", parameters).Subscribe();
                        }
                    });
            }
        }

        private static async Task<DroidRestoreResponse> CheckPurchasesInGooglePlay()
        {
            var result = await GpBillingClient.WithConnectedClient(
                async client =>
                {
                    // Reads the subscription purchases; a failed code is mapped to its message,
                    // falling back to the general restore error.
                    var query = QueryPurchasesParams.NewBuilder().SetProductType(BillingClient.SkuType.Subs).Build();
                    var purchasesResult = await client.QueryPurchasesAsync(query);

                    if (purchasesResult.Result.ResponseCode != BillingResponseCode.Ok)
                    {
                        var message = purchasesResult.Result.ResponseCode
                            .ToErrorMessage()
                            .ValueOr(StringResources.AppStore_GeneralRestoreError);
                        return DroidRestoreResponse.Error(message);
                    }

                    // When several purchases are returned only the first is restored.
                    return purchasesResult.Purchases.IsEmpty()
                        ? DroidRestoreResponse.NoActivePackage(StringResources.AppStore_RestoreErrorMessage)
                        : DroidRestoreResponse.Success(purchasesResult.Purchases.First());
                },
                DroidRestoreResponse.Error(StringResources.AppStore_GeneralRestoreError));

            return result;
        }

        private async Task<Option<SignInData, SingInError>> LoginWithToken(Purchase purchase)
        {
            // The result stream is subscribed before Login is called so a result emitted during
            // Login is not missed; it takes the first success coming from MainStoreView or the
            // first error from any source.
            var tcs = _userManager.LoginResultStream
                .Where(res => res.Match(s => s.SourceView == "MainStoreView",
                    _ => true))
                .Take(1).ToTask();

            var obfuscatedId = ObfuscatedIdData.Parse(purchase.AccountIdentifiers.ObfuscatedAccountId);
            var tokenLogin = $"{purchase.PurchaseToken.ToSha256()}@GOOGLE_PLAY";
            _userManager.Login(tokenLogin, obfuscatedId.Password, new SignInData("MainStoreView", false));
            var result = await tcs;
            return result;
        }

        /// <summary>
        /// True only when the current unlimited info has ErrorCode 0 and access Revoked.
        /// </summary>
        private bool ShouldTryToStartSubscription() => _realmFactory.WithRealm(realm =>
        {
            var unlimitedInfoRepository = _realmFactory.GetRealmRepository<IUnlimitedInfoRepository>(realm);
            var unlimitedInfo = unlimitedInfoRepository.GetCurrent();
            return unlimitedInfo.ErrorCode == 0 && unlimitedInfo.GetUnlimitedAccess() == UnlimitedAccess.Revoked;
        });

        /// <summary>
        /// Clears the flag, publishes the end of the restore, lets the next restore through and
        /// runs any StopObservation deferred while this one ran.
        /// </summary>
        private void OnRestoreFinish()
        {
            RestoreInProgress = false;
            StoreEvents.RestoreProcessing.Publish(false);
            _restoreEvent.Set();
            if (_stopObservingAfterProcessing)
                StopObservation();
        }

        /// <summary>
        /// Every branch ends in UnlockTransactionEvent; on the success path that happens only after
        /// HandlePurchaseSuccess finishes or fails, so the next purchase cannot start earlier.
        /// </summary>
        private void OnPurchaseUpdate(BillingResult result, System.Collections.Generic.IList<Purchase> purchases)
        {
            this.LogDebug($"OnPurchaseUpdate resultCode={result.ResponseCode}");
            if (result.ResponseCode == BillingResponseCode.UserCanceled)
            {
                UnlockTransactionEvent();
            }
            else if (result.ResponseCode != BillingResponseCode.Ok)
            {
                // An already owned item is restored instead of bought; the restore is queued and
                // runs under its own lock.
                if (result.ResponseCode == BillingResponseCode.ItemAlreadyOwned)
                {
                    RestoreSubscription();
                    UnlockTransactionEvent();
                }
                else
                {
                    // Other failure codes are expected to map to a message, which ValueOrFailure
                    // unwraps.
                    ShowErrorMessage(result.ResponseCode.ToErrorMessage().ValueOrFailure());
                    UnlockTransactionEvent();
                }
            }
            else
            {
                if (purchases.IsEmpty())
                {
                    ShowErrorMessage(StringResources.AppStore_GeneralError);
                    UnlockTransactionEvent();
                }
                else
                {
                    var purchase = purchases.First();
                    // Only the first purchase is inspected; any state other than Purchased is
                    // shown as a general error.
                    if (purchase.PurchaseState != PurchaseState.Purchased)
                    {
                        ShowErrorMessage(StringResources.AppStore_GeneralError);
                        UnlockTransactionEvent();
                    }
                    else
                    {
                        ObservableFactory.CreateUnit(async () => { await HandlePurchaseSuccess(purchases.First()); })
                            .RunInTaskObserveOnTask()
                            .Subscribe(_ => UnlockTransactionEvent(), _ => UnlockTransactionEvent());
                    }
                }
            }
        }

        /// <summary>
        /// The toast is wrapped in an observable and run on the UI thread.
        /// </summary>
        private void ShowErrorMessage(string message)
        {
            ObservableFactory.CreateUnit(() => { _dialogService.ShowToast(message); }).RunInUIObserveOnUI().Subscribe();
        }

        /// <summary>
        /// Shared by new purchases and restores: registers the purchase with the backend,
        /// acknowledges it with Play when not yet acknowledged, then publishes SubscriptionStarted.
        /// </summary>
        private async Task HandlePurchaseSuccess(Purchase purchase)
        {
            this.LogDebug($"HandlePurchaseSuccess {purchase.PackageName}, state:{purchase.PurchaseState}");

            bool isSubscriptionStarted = StartSubscription(purchase);
            // StartSubscription has already published an error for a failed request; a
            // non-completed status returns false without one, and either way nothing further is
            // done.
            if (!isSubscriptionStarted)
            {
                return;
            }

            if (purchase.IsAcknowledged)
            {
                StoreEvents.SubscriptionStarted.Publish();
                return;
            }

            var acknowledgeParams = AcknowledgePurchaseParams.NewBuilder()
               .SetPurchaseToken(purchase.PurchaseToken)
               .Build();

            var success = await GpBillingClient.WithConnectedClient(async client =>
            {
                var result = await client.AcknowledgePurchaseAsync(acknowledgeParams);
                this.LogDebug($"HandlePurchaseSuccess result:{result}");
            });
            // A failed acknowledgement is only logged; the backend already accepted the purchase,
            // so SubscriptionStarted is still published.
            if (!success)
            {
                this.LogWarning("purchase was not acknowledged");
            }

            StoreEvents.SubscriptionStarted.Publish();
        }

        private bool StartSubscription(Purchase purchase)
        {
            // The backend receives the app package name, the purchase's first SKU and its token,
            // serialised as JSON.
            var purchaseData = new PurchaseData(Platform.CurrentActivity.PackageName, purchase.Skus.First(),
                purchase.PurchaseToken);

            var subscriptionStarted = RequestHandler
                .HandleProtocolError(() =>
                {
                    var response = _connectionFactory.WithCatalogueConnection(connection =>
                        connection.StartSubscriptionWithExternalService(Core.Comm.Domain.UnlimitedGPlay,
                            JsonConvert.SerializeObject(purchaseData)));
                    // COMPLETED applies the returned unlimited info when present and reports
                    // success; any other status gives Some(false), which is not an error, so no
                    // error event follows.
                    if (response.TransactionStatus == ManagementTransactionStatus.COMPLETED)
                    {
                        var unlimitedInfo = response.CurrentUnlInfo.SomeNotNull();
                        unlimitedInfo.MatchSome(unlimitedInfo =>
                        {
                            _unlimitedManager.ProcessUnlimitedResponse(unlimitedInfo);
                        });
                        return Option.Some<bool, ApplicationError>(true);
                    }

                    return Option.Some<bool, ApplicationError>(false);
                }, ApplicationError.ProtocolError, ApplicationError.GeneralError);

            // A None result carries the ApplicationError from HandleProtocolError and becomes an
            // ActivateSubscriptionError event; callers still just see false.
            subscriptionStarted.MatchNone(HandleStartSubscriptionError);
            return subscriptionStarted.ValueOr(false);
        }

        private void HandleStartSubscriptionError(ApplicationError error)
        {
            // Known protocol codes map to specific errors, with invalid and duplicate
            // subscriptions both publishing PackageNotExists; any other code, a missing protocol
            // exception or a non-protocol error publishes StartSubscriptionFailed.
            if (error.IsProtocolError)
            {
                var err = error.ProtocolException;
                err.Match(pe =>
                {
                    switch (pe.Error)
                    {
                        case Core.Comm.Enums.Errors.ERR_INVALID_SUBSCRIPTION:
                            EventsHub.Publish(ActivateSubscriptionError.PackageNotExists);
                            break;
                        case Core.Comm.Enums.Errors.ERR_UNLIMITED_EXPIRED:
                            EventsHub.Publish(ActivateSubscriptionError.PackageExpired);
                            break;
                        case Core.Comm.Enums.Errors.ERR_DUPLICATE_SUBSCRIPTION:
                            EventsHub.Publish(ActivateSubscriptionError.PackageNotExists);
                            break;
                        default:
                            EventsHub.Publish(ActivateSubscriptionError.StartSubscriptionFailed);
                            break;
                    }
                }, () => EventsHub.Publish(ActivateSubscriptionError.StartSubscriptionFailed));
            }
            else
            {
                EventsHub.Publish(ActivateSubscriptionError.StartSubscriptionFailed);
            }
        }

        /// <summary>
        /// Cancels any pending deferred stop and marks observation active; when already observing,
        /// cancelling the pending stop is its only effect.
        /// </summary>
        public void ObserveTransactionQueue()
        {
            lock (_observeSync)
            {
                _stopObservingAfterProcessing = false;
                if (_isObserving)
                    return;

                _isObserving = true;
            }
        }

        public bool IsTransactionInProgress
        {
            get; private set;
        }

        public bool RestoreInProgress
        {
            get; private set;
        }

        /// <summary>
        /// Queues a load; the outcome comes back as AvailableProductResultReceived.
        /// </summary>
        public void LoadActivePackages()
        {
            _loadPackagesRequests.OnNext(Unit.Default);
        }

        /// <summary>
        /// True only when Play reports Ok for the Subscriptions feature.
        /// </summary>
        private async Task<bool> CanMakePayments()
        {
            var result = await GpBillingClient.WithConnectedClient(client =>
            {
                var code = client.IsFeatureSupported(BillingClient.FeatureType.Subscriptions).ResponseCode;
                return code == BillingResponseCode.Ok;
            }, false);
            return result;
        }

        public void Buy(StorePackage package)
        {
            if (package == null)
                throw new ArgumentNullException(nameof(package));

            // Ignored while a purchase runs; StartTransaction checks again because requests queued
            // earlier can still reach it.
            if (IsTransactionInProgress)
                return;

            _transactionRequest.OnNext(package);
        }

        private async Task StartTransaction(StorePackage package)
        {
            this.LogDebug(nameof(StartTransaction));
            if (IsTransactionInProgress)
                return;

            // Holds the transaction lock until OnPurchaseUpdate, or the missing client branch
            // below, calls UnlockTransactionEvent.
            _transactionEvent.WaitOne();
            _transactionInProgressSubject.OnNext(true);

            // The cast throws InvalidCastException for any package that is not a
            // DroidStorePackage.
            DroidStorePackage gpPackage = (DroidStorePackage)package;

            // A missing DeviceId reads as 0 and is treated as having no account: it is reported,
            // then thrown.
            var accountId = _settingsReader.GetSettings<Option<long>>(c => c.DeviceId).ValueOr(0L);
            if (accountId == 0)
            {
                const string message = "try buy subscription without account";
                this.LogReport(new TryToBuySubscriptionWithoutAccount(message), message);
                throw new NotSupportedException(message);
            }

            var data = new ObfuscatedIdData { Id = accountId };
            var billingFlowParams = BillingFlowParams.NewBuilder()
                .SetSkuDetails(gpPackage.GpDetails)
                .SetObfuscatedAccountId(data.ToString())
                .Build();

            // Launching only opens the Play purchase screen; the outcome arrives later in
            // OnPurchaseUpdate.
            var success = await GpBillingClient.WithConnectedClient(client =>
            {
                client.LaunchBillingFlow(Platform.CurrentActivity, billingFlowParams);
            });
            if (!success)
            {
                const string message = "missing billing client";
                this.LogReport(new MissingBillingClient(message), message);
                UnlockTransactionEvent();
            }
        }

        /// <summary>
        /// Setting the event first lets the next StartTransaction proceed; OnNext(false) then
        /// updates IsTransactionInProgress, the published TransactionProcessing flag and any
        /// deferred stop.
        /// </summary>
        private void UnlockTransactionEvent()
        {
            _transactionEvent.Set();
            _transactionInProgressSubject.OnNext(false);
        }

        /// <summary>
        /// Queues a restore unless one is already running.
        /// </summary>
        public void RestoreSubscription()
        {
            if (RestoreInProgress)
                return;

            _restoreRequests.OnNext(Unit.Default);
        }

        /// <summary>
        /// Stops only when idle: when not observing, a pending deferred stop is cancelled; while a
        /// purchase or restore runs the stop is deferred and retried when that work ends; otherwise
        /// the billing client is cleared.
        /// </summary>
        public void StopObservation()
        {
            lock (_observeSync)
            {
                if (!_isObserving)
                {
                    _stopObservingAfterProcessing = false;
                    return;
                }
                if (IsTransactionInProgress || RestoreInProgress)
                {
                    _stopObservingAfterProcessing = true;
                    return;
                }
                GpBillingClient.Clear();
                _isObserving = false;
            }
        }
    }
}
