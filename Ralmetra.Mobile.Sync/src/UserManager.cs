/*
 * Handles sign-in, registration, token sign-in and logout, keeping credentials and activation
 * state in settings that are read through Realm. Login, SignUp and the token overload of
 * LoginWithToken run their work behind RequestHandler guards. These guards share the _sync lock
 * and the _signingInProgress flag, so only one sign-in or registration runs at a time, and each
 * outcome is pushed onto a result subject. Every sign-in path checks connectivity first. It then
 * either activates the device, after pre-activation cleanup, when the app config is not yet
 * activated, or merges the new account into the current one. Logout has its own flag and stream,
 * waits for synchronization to end, stops downloads and playback, and then publishes logout
 * events.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Ralmetra.Api.Auth.Model.Models;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Client.Http.Security;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Sync;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Common.Properties;
using Ralmetra.Mobile.Common.Requests;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.Domain.Exceptions;
using Ralmetra.Mobile.I18n;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync.Connection;
using Ralmetra.Mobile.Sync.Download.Cover;
using Ralmetra.Mobile.Sync.Download.Publication;
using Ralmetra.Mobile.Sync.Download.Publication.Audio;
using Ralmetra.Mobile.Sync.Download.Sample;
using Ralmetra.Mobile.Sync.Extensions;
using Ralmetra.Mobile.Sync.Errors;
using Optional;
using Optional.Unsafe;
using Realms;

namespace Ralmetra.Mobile.Sync
{
    using Domain = Ralmetra.Core.Comm.Domain;

    /// <summary>
    /// Provides functionality for managing user authentication and access to ralmetra service. It includes methods for logging in
    /// and out, resolving user information, resetting passwords, and merging accounts, as well as properties to track the user's
    /// signed-in status across different platforms. This class serves as the central authority for handling user sessions and
    /// authentication state within the application.
    /// </summary>
    public abstract class UserManager : IUserManager
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="UserManager"/> class.
        /// </summary>
        /// <param name="container">An <see cref="IContainer"/> instance that provides access to various services and resources, such as connection
        /// factories, platform information, user management, and realm factories. If <paramref name="container"/> is null, an
        /// <see cref="ArgumentNullException"/> is thrown.</param>
        protected UserManager(IContainer container)
        {
            // The check must come first because every collaborator below is resolved from this
            // container.
            if (container is null) throw new ArgumentNullException(nameof(container));

            // The ten services are resolved once, here, and kept for the life of the instance. The
            // services that logout and pre-activation cleanup need are instead resolved from
            // IoCContainer.Instance each time they are called.
            _connectionFactory = container.Resolve<IConnectionFactory>();
            _platformInfo = container.Resolve<IPlatformInfo>();
            _realmFactory = container.Resolve<IRealmFactory>();
            _unlimitedManager = container.Resolve<IUnlimitedManager>();
            _settingsReader = container.Resolve<ISettingsReader>();
            _settingsWriter = container.Resolve<ISettingsWriter>();
            _connectivity = container.Resolve<IConnectivity>();
            _countryService = container.Resolve<ICountryService>();
            _referralUrlManager = container.Resolve<IReferralUrlManager>();
            _resolverProperties = container.Resolve<IResolverProperties>();
        }

        #endregion

        #region IUserManager impl

        /// <summary>
        /// Represents an observable sequence of Boolean values that indicates whether a logout is currently in progress.
        /// </summary>
        /// <remarks>The sequence emits <see langword="true"/> when a logout operation is underway, and <see langword="false"/> otherwise.
        /// This allows consumers to react to changes in the logout status, such as updating the UI or enabling/disabling
        /// controls based on whether the system is in the process of logging out.</remarks>
        public IObservable<bool> LogoutInProgress => _logoutStream.AsObservable();

        /// <summary>
        /// Observable sequence that emits a value when either the logout or sign-in process is in progress.
        /// </summary>
		/// <remarks>The sequence emits <see langword="true"/> if either the logout or sign-in process is in progress,
		/// allowing consumers to react to changes in the user's operation state, such as updating the UI or enabling/disabling
		/// controls based on whether the system is in the process of logging in, logging out, or neither.</remarks>
        public IObservable<bool> OperationInProgress => _logoutStream.CombineLatest(_signingInStream, (lhs, rhs) => lhs || rhs);

        /// <summary>
        /// Represents a stream of login attempt results, indicating the outcome of a sign-in operation and any associated
        /// error.
        /// </summary>
        /// <remarks>Subscribe to this stream to receive notifications about the results of login attempts. Each item emitted on the
        /// stream contains an optional result value if the sign-in operation succeeded, or an error if it failed. This allows
        /// clients to handle success and failure scenarios in a type-safe manner using the Optional monad.</remarks>
        public IObservable<Option<SignInData, SingInError>> LoginResultStream => _loginResultStream.AsObservable();

        /// <summary>
        /// Represents a stream that emits information about the results of user registration attempts, including both
        /// successful sign-ins and errors.
        /// </summary>
        /// <remarks>Use this stream to receive notifications about the outcome of user registration operations. Each item emitted
        /// contains an <see cref="Option{SignInData, SingInError}"/> value, which either provides sign-in data for successful
        /// registrations or error details for failed attempts. This stream is useful for responding to registration results in
        /// user interface updates, authentication flows, or logging.</remarks>
        public IObservable<Option<SignInData, SingInError>> RegisterResultStream => _registerResultStream.AsObservable();

        /// <summary>
        /// Gets a value indicating whether the user is signed in using Ralmetra authentication.
        /// </summary>
		/// <remarks>This property reflects the user's current authentication state with Ralmetra services. Use it to
        /// determine if Ralmetra-specific features or data should be available to the user. The value may change after sign-in or
        /// sign-out operations.</remarks>
        public bool IsSignedInWithRalmetra => _settingsReader.GetSettings(config => config.IsSignedInWithRalmetra);

        /// <summary>
        /// Gets a value indicating whether the user is signed in using a T-Mobile account.
        /// </summary>
        /// <remarks>This property is useful for determining if T-Mobile-specific content or features should be displayed to the
        /// user. The value reflects the current sign-in status and may change after login or logout operations.</remarks>
        public bool IsSignedInWithTalvoZo => _settingsReader.GetSettings(config => config.IsSignedInWithTalvoZo);

        /// <summary>
        /// Gets a value indicating whether the user is currently signed in with a Play account.
        /// </summary>
		/// <remarks>This property provides an application-level indicator of sign-in status and does not guarantee that
        /// authentication calls to a Play server will succeed, even if this value is <see langword="true"/>.</remarks>
        public bool IsSignedInWithPlay => _settingsReader.GetSettings(config => config.IsSignedInWithPlay);

        /// <summary>
        /// Gets a value indicating whether the user is currently signed in with a user account.
        /// </summary>
		/// <remarks>Use this property to determine if a user account is authenticated and allowed to perform actions that
        /// require sign-in. This value can change after login and logout operations.</remarks>
        public bool IsSignedInWithPolkomtel => _settingsReader.GetSettings(config => config.IsSignedInWithPolkomtel);

        /// <summary>
        /// Gets a value indicating whether the user is currently signed in.
        /// </summary>
        public bool IsSignedIn => _settingsReader.GetSettings(config => config.IsUserLoggedIn);

        /// <summary>
        /// Asynchronously resolves a user with the specified login credentials using the configured resolver service.
        /// </summary>
		/// <remarks>The returned Option type provides type-safe handling of both success and error cases. Callers should
		/// check the Option value to determine whether the login was successful and to retrieve either the resolver response or
		/// the error details.</remarks>
		/// <returns>A task that represents the asynchronous login operation. The task result contains an Option with the
		/// ResolverResponse if the login succeeds, or an Option with a SingInError if the login fails.</returns>
        public Task<Option<ResolverResponse, SingInError>> TryLogin()
        {
            // ProtocolError and GeneralError are passed as the errors used when the body fails.
            // TryLogin has no _sync guard and does not read _signingInProgress, so it can run at
            // the same time as a guarded sign-in.
            return RequestHandler.HandleProtocolError(async () =>
            {
                // Going offline short-circuits the call before any realm or resolver access.
                if (!_connectivity.IsConnected)
                {
                    return Option.None<ResolverResponse, SingInError>(SingInError.NoNetwork);
                }

                // Credentials are copied out of the realm scope as a plain string tuple so they
                // are still usable after WithRealm returns and across the await below. A missing
                // UserName or Password becomes an empty string, so the resolver is still called
                // instead of failing here.
                var credentials = _realmFactory.WithRealm(realm =>
                {
                    var appConfig = Db.ContainerExtensions
                        .ResolveWithRealm<ISettingsRepository>(IoCContainer.Instance, realm).AppConfig;

                    var login = appConfig.UserName.ValueOr(string.Empty);
                    var pass = appConfig.Password.ValueOr(string.Empty);
                    return (login, pass);
                });

                // SomeNotNull turns a null resolver result into None, which the Match below
                // reports as ResolverEmptyResponse.
                var response = (await _connectionFactory.CreateResolver().ResolveUser(
                        credentials.login,
                        credentials.pass,
                        _platformInfo.ToMobileOperatingSystem()))
                    .SomeNotNull();

                return response.Match(
                    Option.Some<ResolverResponse, SingInError>,
                    () => Option.None<ResolverResponse, SingInError>(SingInError.ResolverEmptyResponse));
            }, SingInError.ProtocolError, SingInError.GeneralError);
        }

        /// <summary>
        /// Attempts to log in with the specified authentication token.
        /// </summary>
        /// <remarks>The device is activated with the token for the given domain. This method is thread-safe and ensures
        /// only one login operation is in progress at a time.</remarks>
        /// <param name="token">The authentication token used to verify the user's identity. Cannot be null or empty.</param>
        /// <param name="domain">The domain associated with the token.</param>
        /// <param name="userName">An optional user name passed along with the token when activating the device.</param>
        /// <returns>An Option containing a SingInError if the login attempt fails; otherwise, an empty Option indicating success.</returns>
        public Option<SingInError> LoginWithToken(string token, Domain domain, Option<string> userName)
        {
            // A null or empty token throws before the lock is touched, so an invalid call never
            // counts as a sign-in in progress.
            if (string.IsNullOrEmpty(token)) throw new ArgumentException(nameof(token));

            // This guard is given no notifyInProgress callback, so it only reads
            // _signingInProgress and never sets it or emits on _signingInStream. The result is
            // inverted compared with the other paths: Some holds the error and None means success.
            // A concurrent guarded sign-in yields Some(AlreadyInProgress).
            return RequestHandler.HandleSingleRequest(
                _sync, 
                isInProgress: () => _signingInProgress,
                alreadyInProgressError: () => SingInError.AlreadyInProgress,
                request: () => DoSignInWithToken(token, domain, userName));
        }
        
        /// <summary>
        /// Registers a new user asynchronously, notifying observers of the operation's progress and result.
        /// </summary>
        /// <remarks>Only one register operation can run at a time. Observers are notified of the operation's
        /// progress and outcome via the returned observable. The method notifies observers about the operation's start,
        /// success, and failure, including relevant error information on failure.</remarks>
        /// <param name="data">The registration data containing the user information to be used for account creation.</param>
        /// <param name="signInData">Sign-in parameters and options passed to the underlying sign-in flow.</param>
        /// <returns>An observable sequence that emits an Option containing the sign-in data if registration succeeds, or an
        /// error if registration fails. The sequence will emit exactly one item upon completion.</returns>
        private IObservable<Option<SignInData, SingInError>> Register(RegistrationData data, SignInData signInData)
        {
            this.LogDebug("Register started");

            // notifyInProgress sets the shared flag and emits on _signingInStream, which feeds
            // OperationInProgress. Because registration and both guarded sign-in flows share
            // _signingInProgress, each one excludes the others.
            return RequestHandler.HandleSingleRequestWithNotification(
                _sync, 
                isInProgress: () => _signingInProgress,
                notifyInProgress: inProgress =>
                {
                    _signingInProgress = inProgress;
                    _signingInStream.OnNext(inProgress);
                },
                alreadyInProgressError: () => SingInError.AlreadyInProgress,
                request: () => DoRegister(data, signInData));
        }

        /// <summary>
        /// The subscription is not kept, so the call is fire-and-forget. Callers see the outcome
        /// only through RegisterResultStream, and a result produced before they subscribe is lost
        /// because that subject has no replay.
        /// </summary>
        public void SignUp(RegistrationData data, SignInData signInData)
        {
            Register(data, signInData)
                .RunInTaskObserveOnUI()
                .Subscribe(result => _registerResultStream.OnNext(result));
        }

        /// <summary>
        /// The password sign-in outcome goes to LoginResultStream. That is the same stream that
        /// token sign-in uses, so subscribers cannot tell the two apart by stream.
        /// </summary>
        public void Login(string login, string password, SignInData signInData)
        {
            SignInWithRalmetra(login, password, signInData)
                .RunInTaskObserveOnUI()
                .Subscribe(result => _loginResultStream.OnNext(result));
        }

        /// <summary>
        /// This is the observable counterpart of the Option-returning LoginWithToken overload. It
        /// updates _signingInStream and publishes its result instead of returning it.
        /// </summary>
        public void LoginWithToken(string token, Domain domain, SignInData signInData, Option<string> userName)
        {
            SignInWithToken(token, domain, signInData, userName)
                .RunInTaskObserveOnUI()
                .Subscribe(result => _loginResultStream.OnNext(result));
        }

        private Option<SignInData, SingInError> DoRegister(RegistrationData data, SignInData signInData)
        {
            return RequestHandler.HandleProtocolError(() =>
            {
                // The signed-in check runs before the connectivity check, so a user who is already
                // signed in gets AlreadySignedIn even while offline.
                if (IsSignedInWithRalmetra)
                {
                    this.LogDebug("DoRegister already signed in with Ralmetra");

                    return Option.None<SignInData, SingInError>(SingInError.AlreadySignedIn);
                }

                if (!_connectivity.IsConnected)
                {
                    return Option.None<SignInData, SingInError>(SingInError.NoNetwork);
                }
                this.LogDebug("DoRegister resolving user");
                
                // Registration runs synchronously inside the realm scope. Any exception thrown
                // there reaches HandleProtocolError, and on success the caller's signInData is
                // returned unchanged.
                _realmFactory.WithRealm(realm =>
                {
                    Register(data, realm);
                });

                return Option.Some<SignInData, SingInError>(signInData);

            }, SingInError.ProtocolError, SingInError.GeneralError);
        }

        private void Register(RegistrationData data, Realm realm)
        {
            // The settings repository is bound to this realm, so AppConfig and AccountInfo writes
            // below go through the same realm instance.
            var settingsRepository = Db.ContainerExtensions.ResolveWithRealm<ISettingsRepository>(IoCContainer.Instance, realm);
            var appConfig = settingsRepository.AppConfig;
                    
            // The using declaration keeps the connection open until the method ends, because
            // MergeAccounts in the else branch reuses it.
            using var connection = _connectionFactory.CreateCore();
            
            // Login and password are sent as UTF-8 bytes, and the domain is always Play, whatever
            // the current account's domain is.
            var platformRequest = new RegistrationRequestExt
            {
                DeviceCode = DeviceId(_platformInfo),
                Domain = Core.Comm.Packets.Requests.UserDomain.Play,     // default for ralmetra users is "play"
                Email = data.Email,
                Locale = appConfig.UserLocale, // for european countries must be De
                Password = System.Text.Encoding.UTF8.GetBytes(data.Password),
                User = System.Text.Encoding.UTF8.GetBytes(data.Login),
                ExtraData = new RegistrationExtra { AcceptsNewsletter = data.AcceptNewsletter },
                JoinLoyalty = true
            };
            
            var response = connection.Register(platformRequest);

            var accountInfo = settingsRepository.AccountInfo;
            // The loyalty flag is set after every successful Register call, matching JoinLoyalty =
            // true in the request.
            accountInfo.UpdateIsLoyalUser(true);

            // The decision uses the locale that was sent, not anything in the response. Only De
            // stores '.' with "€"; other locales leave the locale info untouched.
            if (platformRequest.Locale == Core.Comm.Packets.Requests.UserLocale.De)
            {
                accountInfo.UpdateLocaleInfo('.', "€");
            }

            // On a device that is not yet activated, the response supplies the device id and
            // account domain to save. On an activated device, the newly registered Play account is
            // merged into the current one, and the register response is used only for its referral
            // URL.
            if (appConfig.IsActivated == false)
            {
                DoPreactivationCleanup();
                
                appConfig.SaveSignUpConfig(data.Login, data.Password, response.DeviceId, response.AccountDomain, _platformInfo.VendorId);
                _unlimitedManager.ProcessUnlimitedResponse(response);
                
                // UserReferralUrl may be null, in which case SomeNotNull passes None to the
                // referral manager.
                _referralUrlManager.ProcessReferralUrl(response.UserReferralUrl.SomeNotNull());
            }
            else
            {
                MergeAccounts(Domain.Play, data.Login, data.Password, appConfig, connection);

                _referralUrlManager.ProcessReferralUrl(response.UserReferralUrl.SomeNotNull());
            }
        }

        /// <summary>
        /// The caller owns the connection and its disposal; this method only uses it. Login and
        /// password must be non-empty, while a missing stored name or password for the current
        /// account is sent as an empty string.
        /// </summary>
        public void MergeAccounts(Domain targetDomain, string login, string password, IAppConfig appConfig, IExtendedCoreConnection connection)
        {
            if (string.IsNullOrEmpty(login)) throw new ArgumentException(nameof(login));
            if (string.IsNullOrEmpty(password)) throw new ArgumentException(nameof(password));
            if (appConfig is null) throw new ArgumentNullException(nameof(appConfig));
            if (connection is null) throw new ArgumentNullException(nameof(connection));

            // Target fields carry the new credentials and current fields carry the stored account,
            // so the merge goes from the stored account into the target account.
            var request = new MergeAccountRequest
            {
                TargetAccountDomain = targetDomain,
                TargetAccountName = login,
                TargetAccountPassword = password,

                CurrentAccountDomain = appConfig.UserDomain,
                CurrentAccountName = appConfig.UserName.ValueOr(string.Empty),
                CurrentAccountPassword = appConfig.Password.ValueOr(string.Empty),

                DeviceId = appConfig.DeviceIdOrDefault
            };
            
            this.LogDebug($"Register merging accounts name={request.TargetAccountName} " +
                $"current domain={request.CurrentAccountDomain} name={request.CurrentAccountName}");
                            
            // If the merge call throws, neither the unlimited-response processing nor the
            // AccountsMerged event happens. Both run only after a successful response.
            var mergeResponse = connection.MergeAccounts(request);

            _unlimitedManager.ProcessUnlimitedResponse(mergeResponse);

            SynchronizeEvents.AccountsMerged.Publish();
        }

        private IObservable<Option<SignInData, SingInError>> SignInWithRalmetra(string login, string password, SignInData signInData)
        {
            this.LogDebug("SignInWithRalmetra started");

            // This uses the same guard and shared flag as Register, so a second password sign-in,
            // registration or observable token sign-in started meanwhile gets AlreadyInProgress.
            return RequestHandler.HandleSingleRequestWithNotification(
                _sync, 
                isInProgress: () => _signingInProgress,
                notifyInProgress: inProgress =>
                {
                    _signingInProgress = inProgress;
                    _signingInStream.OnNext(inProgress);
                },
                alreadyInProgressError: () => SingInError.AlreadyInProgress,
                request: () => DoSignIn(login, password, signInData));
        }

        private async Task<Option<SignInData, SingInError>> DoSignIn(string login, string password, SignInData signInData)
        {
            return await RequestHandler.HandleProtocolError(async () =>
            {
                // As in DoRegister, being signed in takes priority over being offline.
                if (IsSignedInWithRalmetra)
                {
                    this.LogDebug("DoSignIn already signed in with Ralmetra");

                    return Option.None<SignInData, SingInError>(SingInError.AlreadySignedIn);
                }

                if (!_connectivity.IsConnected)
                {
                    return Option.None<SignInData, SingInError>(SingInError.NoNetwork);

                }

                // resolve user
                if (signInData.ResolveUser)
                {
                    // With ResolveUser set, the resolver's answer decides whether the server
                    // configuration must change before signing in.
                    return await ResolveUser(login, password, signInData);
                }
                else
                {
                    this.LogDebug("DoSignIn resolving user");

                    // Without resolving, sign-in goes against the server configuration already
                    // stored in settings.
                    _realmFactory.WithRealm(realm =>
                    {
                        SignIn(login, password, realm);
                    });

                    return Option.Some<SignInData, SingInError>(signInData);
                }
                
            }, SingInError.ProtocolError, SingInError.GeneralError);
        }

        private async Task<Option<SignInData, SingInError>> ResolveUser(string login, string password, SignInData signInData)
        {
            this.LogDebug("DoSignIn resolving user");
            
            // The resolver gets the typed credentials, not the stored ones that TryLogin reads.
            var response = (await _connectionFactory.CreateResolver().ResolveUser(login, 
                password, _platformInfo.ToMobileOperatingSystem())).SomeNotNull();

            return response.Match(response =>
            {
                // This builds "key -> value" strings only for the log. For example, ServiceUrls
                // {a: x, b: y} logs as "a -> x, b -> y", and a null dictionary logs as an empty
                // list.
                var serviceUrls = response.ServiceUrls.SomeNotNull()
                    .Map(d => d.Keys.Select(k => k + " -> " + d[k]))
                    .ValueOr(Enumerable.Empty<string>);

                var urls = string.Join(", ", serviceUrls);
                
                this.LogDebug($"DoSignIn resolver response: BaseAddress={response.BaseAddress} " +
                    $"ServiceUrls=[{urls}] CountryIsoCode={response.CountryIsoCode}");

                // A mismatch in either the country ISO code or the base address sends the flow to
                // ChangeServerConfiguration. For example, a stored country with code DE and a
                // resolver answer of PL switches configuration, even if the base addresses match.
                if (response.CountryIsoCode != _settingsReader.GetSettings(ac => ac.Country).ToIsoCode() ||
                    response.BaseAddress != _settingsReader.GetSettings(s => s.BaseAddress))
                {
                    return ChangeServerConfiguration(login, password, signInData, response);
                }

                // When both values match, sign-in runs against the current configuration.
                _realmFactory.WithRealm(realm =>
                {
                    SignIn(login, password, realm);
                });

                // The response is stored as pending only on this path, after SignIn succeeds. The
                // ChangeServerConfiguration path does not store it.
                _resolverProperties.StoreAsPending(response);

                return Option.Some<SignInData, SingInError>(signInData);
            }, 
            () =>
            {
                this.LogDebug($"DoSignIn resolver response is null");

                return Option.None<SignInData, SingInError>(SingInError.ResolverEmptyResponse);
            });
        }
        
        /// <summary>
        /// Applies the country and server configuration returned by the resolver and signs in.
        /// Used as a workaround for problems with country selection in the login screen.
        /// </summary>
        private Option<SignInData, SingInError> ChangeServerConfiguration(string login, string password, SignInData signInData, ResolverResponse response)
        {
            // FromIsoCode returns an Option. An unrecognised code yields IncorrectCountryConfig,
            // and no setting is changed.
            var country = CountryConvert.FromIsoCode(response.CountryIsoCode);

            return country.Match(country =>
            {
                // The certificate server name and server config are written before anything else,
                // and SignIn runs last, after every configuration write and the restart request.
                SslCoreWrapper.CertificateServerName = response.BaseAddress;
                _settingsWriter.WriteSettings(config => config.SaveServerConfig(response.ToServerConfig()));

                _countryService.ChangeUiToCountry(country);

                // Personalized lists are cleared before the new country is written to settings.
                _realmFactory.WithRealm(realm => _realmFactory.GetRealmRepository<Db.PersonalizedLists.IPersonalizedListsRepository>(realm).Clear());
                _settingsWriter.WriteSettings(ac => ac.ChangeCountry(country));

                // The restart request is published before sign-in runs. If SignIn then throws, the
                // configuration changes above stay in place, and the exception reaches
                // HandleProtocolError.
                AppRequests.RestartUiRequest.Publish();

                _realmFactory.WithRealm(realm =>
                {
                    SignIn(login, password, realm);
                });

                return Option.Some<SignInData, SingInError>(signInData);
            },
            () =>
            {
                return Option.None<SignInData, SingInError>(SingInError.IncorrectCountryConfig);
            });
        }

        /// <summary>
        /// The same activation-or-merge split as Register applies, but a device that is not
        /// activated is activated with login and password bytes instead of being registered.
        /// </summary>
        private void SignIn(string login, string password, Realm realm)
        {
            var appConfig = Db.ContainerExtensions.ResolveWithRealm<ISettingsRepository>(IoCContainer.Instance, realm).AppConfig;

            using var connection = _connectionFactory.CreateCore();
            if (appConfig.IsActivated == false)
            {
                DoPreactivationCleanup();

                var loginBytes = System.Text.Encoding.UTF8.GetBytes(login);
                var passwordBytes = System.Text.Encoding.UTF8.GetBytes(password);
                var deviceId = DeviceId(_platformInfo);
                
                this.LogDebug("SignIn activating device");
                
                // The activation response supplies the device id and account domain to save, and
                // its referral URL is processed directly.
                var response = connection.ActivateDevice(loginBytes, passwordBytes, deviceId);
                appConfig.SaveSignUpConfig(login, password, response.DeviceId, response.AccountDomain, _platformInfo.VendorId);
                _unlimitedManager.ProcessUnlimitedResponse(response);
                _referralUrlManager.ProcessReferralUrl(response.UserReferralUrl.SomeNotNull());
            }
            else
            {
                // In the merge branch, no response carries a referral URL here, so the referral
                // manager is asked to Sync instead.
                MergeAccounts(Domain.Play, login, password, appConfig, connection);

                _referralUrlManager.Sync();
            }
        }
        
        private IObservable<Option<SignInData, SingInError>> SignInWithToken(string token, Domain domain, SignInData signInData, Option<string> userName)
        {
            this.LogDebug("SignInWithToken started");

            // This is the same guard as password sign-in, so a token sign-in and a password
            // sign-in cannot overlap.
            return RequestHandler.HandleSingleRequestWithNotification(
                _sync, 
                isInProgress: () => _signingInProgress,
                notifyInProgress: inProgress =>
                {
                    _signingInProgress = inProgress;
                    _signingInStream.OnNext(inProgress);
                },
                alreadyInProgressError: () => SingInError.AlreadyInProgress,
                request: () => DoSignInWithToken(token, domain, signInData, userName));
        }

        /// <summary>
        /// Unlike the password flow, token sign-in does not check IsSignedInWithRalmetra. Only
        /// connectivity can stop it before activation.
        /// </summary>
        private Option<SignInData, SingInError> DoSignInWithToken(string token, Domain domain, SignInData signInData, Option<string> userName)
        {
            return RequestHandler.HandleProtocolError(() =>
            {
                if (!_connectivity.IsConnected)
                {
                    return Option.None<SignInData, SingInError>(SingInError.NoNetwork);
                }
                
                _realmFactory.WithRealm(realm =>
                {
                    InternalSignInWithToken(token, domain, userName, realm);
                });

                return Option.Some<SignInData, SingInError>(signInData);

            }, SingInError.ProtocolError, SingInError.GeneralError);
        }

        /// <summary>
        /// Backs the public Option-returning LoginWithToken: Some carries an error, and None means
        /// the activation call completed.
        /// </summary>
        private Option<SingInError> DoSignInWithToken(string token, Domain domain, Option<string> userName)
        {
            return RequestHandler.HandleProtocolError(() =>
            {
                if (!_connectivity.IsConnected)
                {
                    return Option.Some(SingInError.NoNetwork);
                }

                _realmFactory.WithRealm(realm =>
                {
                    InternalSignInWithToken(token, domain, userName, realm);
                });

                return Option.None<SingInError>();

            }, SingInError.ProtocolError, SingInError.GeneralError);
        }

        /// <summary>
        /// The device is always activated with the token, even when it is already activated.
        /// Cleanup runs only when it is not, and the token path never merges accounts.
        /// </summary>
        private void InternalSignInWithToken(string token, Domain domain, Option<string> userName, Realm realm)
        {
            this.LogDebug("InternalSignInWithToken started");

            var settingsRepository = Db.ContainerExtensions.ResolveWithRealm<ISettingsRepository>(IoCContainer.Instance, realm);
            var appConfig = settingsRepository.AppConfig;
                    
            using var connection = _connectionFactory.CreateCore();
            if (appConfig.IsActivated == false)
            {
                DoPreactivationCleanup();
            }

            var deviceId = DeviceId(_platformInfo);
            
            this.LogDebug("InternalSignInWithToken activating device");

            // When userName is None, ValueOrDefault passes null to ActivateDevice.
            var response = connection.ActivateDevice(deviceId, token, domain, userName.ValueOrDefault());
            // A null response saves nothing and the method still returns normally, so the caller
            // reports success.
            response.SomeNotNull().MatchSome(response =>
            {
                // When UserLogin is null, the user id string becomes the login. The response token
                // is saved in the password slot, together with the domain the caller passed rather
                // than one taken from the response.
                var login = response.UserLogin.SomeNotNull().ValueOr(() => response.UserId.ToString());
                appConfig.SaveSignUpConfig(login, response.Token, response.DeviceId, domain, _platformInfo.VendorId);
                _unlimitedManager.ProcessUnlimitedResponse(response);
            });
        }

        /// <summary>
        /// Returns a byte array representing the device's unique identifier, or an empty array if the device ID cannot be
        /// retrieved.
        /// </summary>
		/// <param name="platformInfo">The platform information provider from which to retrieve the device identifier.</param>
		/// <returns>A byte array containing the device ID encoded as UTF-8. Returns an empty array if the device ID is null
		/// or cannot be obtained.</returns>
        private byte[] DeviceId(IPlatformInfo platformInfo)
        {
            // A null device id becomes an empty byte array, so requests still carry a non-null
            // device code.
            return System.Text.Encoding.UTF8.GetBytes(platformInfo.GetDeviceId() ?? "");
        }

        /// <summary>
        /// Initiates a logout operation for the current user and returns an observable sequence that emits the result of the
        /// logout.
        /// </summary>
        /// <remarks>Subscribe to the returned observable to receive notification of the logout outcome. If
        /// the logout fails, the observable emits an error; otherwise, it emits Unit to indicate success. This method is
        /// thread-safe and ensures that concurrent logout requests are managed appropriately.</remarks>
        /// <returns>An <see cref="IObservable{T}"/> that emits an <see cref="Option{Unit, LogoutError}"/> value indicating
        /// whether the logout operation succeeded or failed.</returns>
        public IObservable<Option<Unit, LogoutError>> Logout()
        {
            this.LogDebug("Logout started");
            
            // LogoutRequest is published before the guard runs, so it goes out even when a logout
            // is already in progress or nobody is signed in.
            DomainEvents.LogoutRequest.Publish();

            // Logout has its own flag and stream, so it is not blocked by a sign-in in progress.
            // OperationInProgress merges both streams for the UI.
            return RequestHandler.HandleSingleRequestWithNotification(
                _sync, 
                isInProgress: () => _logoutInProgress,
                notifyInProgress: inProgress =>
                {
                    _logoutInProgress = inProgress;
                    _logoutStream.OnNext(inProgress);
                },
                alreadyInProgressError: () => LogoutError.AlreadyInProgress,
                request: DoLogout);
        }

        /// <summary>
        /// Performs the logout operation for the current user.
        /// </summary>
        /// <remarks>This method waits for synchronization to finish, stops downloads and playback, clears cookies,
        /// logs out of the Kindle account and signals the logout to other components. If the user is not signed in,
        /// the method returns an error indicating this status. Exceptions are reported and returned as a general error.</remarks>
        /// <returns>An optional value containing a Unit result on success, or a LogoutError if the logout cannot be completed.</returns>
        private async Task<Option<Unit, LogoutError>> DoLogout()
        {
            this.LogDebug("DoLogout observable started");
            
            return await RequestHandler.HandleGeneralError(async () =>
            {
                this.LogDebug("DoLogout waiting for semaphore");
                
                // If nobody is signed in, the method returns UserNotSignedIn without waiting for
                // sync or touching any service.
                if (!IsSignedIn)
                {
                    return Option.None<Unit, LogoutError>(LogoutError.UserNotSignedIn);
                }
                
                // This waits until the sync manager's IsSynchronizing emits false. If that stream
                // never emits false, the logout stays in progress.
                _ = await IoCContainer.Instance.Resolve<ISyncManager>().IsSynchronizing.FirstAsync(x => !x);

                // Downloads and playback stop before cookies are cleared and the logout workflow
                // runs. Any exception here skips all the later steps.
                IoCContainer.Instance.Resolve<ICoverDownloadService>().StopDownload();
                await IoCContainer.Instance.Resolve<IPublicationDownloadService>().StopDownload();
                await IoCContainer.Instance.Resolve<IAudioDownloadService>().StopDownload(true);
                StopPlayback();
                await IoCContainer.Instance.Resolve<ISampleDownloadService>().StopDownload();
                await IoCContainer.Instance.Resolve<ICookieManager>().ClearAllCookies();
                await IoCContainer.Instance.Resolve<IKindleUserManager>().Logout();
                
                // The logout workflow and the UserLoggedOut event run only after every earlier
                // step finished without throwing.
                IoCContainer.Instance.Resolve<ILogoutWorkflow>().Logout();

                DomainEvents.UserLoggedOut.Publish();
                
                this.LogDebug("DoLogout observable finished");                

                return Option.Some<Unit, LogoutError>(Unit.Default);

            }, e =>
            {
                // The exception is reported wrapped in a LogoutException and returned as
                // GeneralError carrying the original exception.
                this.LogReport(new LogoutException(e), "DoLogout exception");
                return LogoutError.GeneralError(e);
            });
        }

        /// <summary>
        /// Stops the current playback session.
        /// </summary>
        /// <remarks>Called during logout so that audio playback ends before the user's data is cleared.</remarks>
        protected abstract void StopPlayback();

        private void DoPreactivationCleanup()
        {
            // The cleanup workflow is resolved from the global container on each call. All callers
            // run it before new credentials are saved.
            IoCContainer.Instance.Resolve<IPreactivationCleanupWorkflow>().Execute();
        }

        #endregion

        private readonly IConnectionFactory _connectionFactory;
        private readonly IPlatformInfo _platformInfo;
        private readonly IUnlimitedManager _unlimitedManager;
        private readonly IRealmFactory _realmFactory;
        private readonly ISettingsReader _settingsReader;
        private readonly ISettingsWriter _settingsWriter;
        private readonly ICountryService _countryService;
        private readonly IConnectivity _connectivity;
        private readonly IReferralUrlManager _referralUrlManager;
        private readonly IResolverProperties _resolverProperties;

        /// <summary>
        /// A single lock object is shared by the sign-in and logout guards.
        /// </summary>
        private readonly object _sync = new();

        /// <summary>
        /// These flags are read by the guard delegates and written in the notify callbacks, which
        /// may run on different threads; volatile keeps each read current.
        /// </summary>
        private volatile bool _signingInProgress;
        private volatile bool _logoutInProgress;

        /// <summary>
        /// These BehaviorSubjects start at false, so a new subscriber gets the current state at
        /// once, and OperationInProgress can emit through CombineLatest before any operation runs.
        /// </summary>
        private readonly ISubject<bool> _signingInStream = new BehaviorSubject<bool>(false);
        private readonly ISubject<bool> _logoutStream = new BehaviorSubject<bool>(false);
        /// <summary>
        /// These are plain subjects with no replay, so a subscriber sees only results published
        /// after it subscribed.
        /// </summary>
        private readonly ISubject<Option<SignInData, SingInError>> _loginResultStream = new Subject<Option<SignInData, SingInError>>();
        private readonly ISubject<Option<SignInData, SingInError>> _registerResultStream = new Subject<Option<SignInData, SingInError>>();
    };
}
