/*
 * Activates this device against the core server, registers a new account, or links an account from
 * an external service. Each server call opens its own core connection and disposes it afterwards.
 * On success, credentials go into Config and the key store is rebuilt, or, if the device is
 * already activated, its current account is merged into the target account. Most public methods
 * come in pairs: one returns a ProtocolResult built by TryInvoke, which turns exceptions into
 * error results, and the other unpacks it into a plain value plus an errorMsg out parameter.
 * Server responses from the newer protocol end in SyncManager.ProcessUnlimitedUpdate.
 */
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Enums;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets.Responses;
using Ralmetra.Core.Comm.Packets.Responses.Unlimited;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Core.Utils.Encryption;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Native;
using Ralmetra.Reader.Sync;
using System;
using System.Net;
using System.Text;
using Ralmetra.Core.Comm;

namespace Ralmetra.Reader.Sync
{
    /// <summary>
    /// Holds no state of its own: every member is static and works through the shared
    /// Config.Instance, DocDb.Instance and SyncManager.Instance objects.
    /// </summary>
    public class Activation
    {
        /// <summary>
        /// Same as Activate with throwOnError set, so non-protocol failures such as network errors
        /// propagate to the caller after being logged, while protocol failures still return false.
        /// </summary>
        public static bool ActivateOrDie(string user, string pass, out string errorMsg, System.Action<ActivationUnlimitedResponse> customAction = null)
        {
            return Activate(user, pass, out errorMsg, customAction, true);
        }

        /// <summary>
        /// Throws if already logged in to Ralmetra. Returns false with a localized errorMsg on
        /// failure, or rethrows non-protocol errors when throwOnError is set; protocol errors are
        /// never rethrown.
        /// </summary>
        public static bool Activate(string user, string pass, out string errorMsg, System.Action<ActivationUnlimitedResponse> customAction = null, bool throwOnError = false)
        {
            // This check sits outside the try block, so the InvalidOperationException escapes
            // whatever throwOnError is.
            if (Config.Instance.IsLoggedInRalmetra)
            {
                throw new InvalidOperationException("already logged in Ralmetra");
            }

            ICoreConnection coreConnection = null;
            // Every successful path leaves errorMsg null; only the catch blocks assign it.
            errorMsg = null;
            try
            {
                //NOTE: need to cast them to byte[] first to avoid incorrect casting than may happen with codePage detection
                var usr = Encoding.UTF8.GetBytes(user);
                var pas = Encoding.UTF8.GetBytes(pass);
               
                // The connection is created inside the try block, so the finally block disposes it
                // on every path, including when ActivateDevice throws.
                coreConnection = ConnectionFactory.CoreConnection();

                // The newer protocol path passes its response to SyncManager; the older path only
                // stores the credentials, under the default Ralmetra domain.
                if (ProtocolVersions.HandlesUnlimited)
                {
                    AbstractUnlimitedResponse response = null;
                    // A device that is not yet activated is activated outright; an already
                    // activated one keeps its device id and has its current account merged into
                    // the Ralmetra account instead.
                    if (!Config.Instance.IsActivated)
                    {
                        var accountResponse = coreConnection.ActivateDevice(
                            usr, pas,
                            Platform.Instance.NativeLib.getDeviceCode());

                        // With a customAction the caller handles the response instead of
                        // storeUserData, and the key store is recreated unconditionally;
                        // storeUserData recreates it only when setupUsrData returns true.
                        if (customAction != null)
                        {
                            customAction.Invoke(accountResponse);
                            DocDb.Instance.KeyStore.recreate();
                        }
                        else
                        {
                            // The domain stored is the AccountDomain the server reports, not
                            // necessarily the Ralmetra default.
                            storeUserData(user, pass, accountResponse.DeviceId, accountResponse.AccountDomain);
                        }
                        response = accountResponse;
                    }
                    else
                    {
                        // The target is the Ralmetra account being signed into. The current
                        // account credentials come from Config, and the passwords go as plain
                        // strings rather than the UTF-8 bytes used for ActivateDevice.
                        var mergeReq = new MergeAccountRequest()
                        {
                            TargetAccountDomain = Ralmetra.Core.Comm.Domain.Ralmetra,
                            TargetAccountName = user,
                            TargetAccountPassword = pass,
                            CurrentAccountDomain = Config.Instance.CurrentlyLoggedInDomain,
                            CurrentAccountName = Config.Instance.UserName,
                            CurrentAccountPassword = Config.Instance.Password,
                            DeviceId = Config.Instance.DeviceId,
                        };
                        response = coreConnection.MergeAccounts(mergeReq);
                    }
                    
                    // Both branches reach this call, and getting past it without an exception is
                    // what makes the method return true.
                    SyncManager.Instance.ProcessUnlimitedUpdate(response);
                    return true;
                }
                else
                {
                    var accountResponse = coreConnection.ActivateDevice_old(
                        usr, pas,
                        Platform.Instance.NativeLib.getDeviceCode());

                    storeUserData(user, pass, accountResponse.DeviceId);
                    return true;
                }
            }
            catch (ProtocolException e)
            {
                // Protocol errors are only translated into a localized message; unlike the general
                // catch, they are not logged.
                errorMsg = IoCContainer.Instance.Resolve<ILocalize>().GetExceptionMessage(e);
                return false;
            }
            catch (Exception e)
            {
                Log.Warning(null, "Activation failed: {0}", e);

                // A WebException whose message contains this text gets the fixed
                // connection-failure string; every other exception gets the localized message for
                // that exception.
                if (e is WebException && e.Message.Contains("Network is unreachable"))
                {
                    errorMsg = StringResources.protocol_failed_to_connect;
                }
                else
                {
                    errorMsg = IoCContainer.Instance.Resolve<ILocalize>().GetExceptionMessage(e);
                }

                // A bare throw rethrows the original exception with its stack trace, after
                // errorMsg has been set.
                if (throwOnError) throw;
                return false;
            }
            finally
            {
                // coreConnection stays null if ConnectionFactory.CoreConnection throws, hence the
                // check.
                if (coreConnection != null)
                {
                    coreConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Throws if already logged in to serviceName, then requests a token for it. In background
        /// mode the token is turned into a challenge response and used either to activate the
        /// device or to merge into targetAccountDomain. In interactive mode the method stops once a
        /// token is obtained.
        /// </summary>
        public static ProtocolResult<bool> ActivateExternalAccount(Domain serviceName, bool background = true, string username = null, Ralmetra.Core.Comm.Domain targetAccountDomain = Ralmetra.Core.Comm.Domain.Ralmetra)
        {
            if (Config.Instance.IsLoggedInDomain(serviceName))
            {
                throw new InvalidOperationException("already logged in in " + serviceName);
            }

            ProtocolResult<string> tr = RequestToken(serviceName, username, background);
            string token = tr.Result;

            // An empty token counts as a failure even when the call itself reported no error; the
            // ?? keeps the log line readable when no message was set.
            if (tr.IsError || string.IsNullOrEmpty(token))
            {
                Log.Error("Request token failed: {0}", tr.ErrorMessage ?? "??");
                return new ProtocolResult<bool>(tr);
            }

            if (background)
            {
                // The challenge response, not the raw token, is what serves as the password for
                // activation or merge.
                string response = ChallengeResponse.ResponseForChallenge(token, username);

                if (!Config.Instance.IsActivated)
                {
                    // No customAction is passed, so ActivateWithToken stores the login and the
                    // server-issued token under serviceName.
                    ProtocolResult<bool> result = ActivateWithToken(response, serviceName, username: username);

                    return result;
                }
                else
                {
                    // The merge targets targetAccountDomain, which defaults to Ralmetra and may
                    // differ from serviceName; TryInvoke opens and disposes the connection.
                    return TryInvoke<bool>("MergeAccounts", conn =>
                    {
                        var req = new MergeAccountRequest()
                        {
                            TargetAccountDomain = targetAccountDomain,
                            TargetAccountName = username,
                            TargetAccountPassword = response,
                            CurrentAccountDomain = Config.Instance.CurrentlyLoggedInDomain,
                            CurrentAccountName = Config.Instance.UserName,
                            CurrentAccountPassword = Config.Instance.Password,
                            DeviceId = Config.Instance.DeviceId,
                        };

                        AbstractUnlimitedResponse response1 = conn.MergeAccounts(req);
                        SyncManager.Instance.ProcessUnlimitedUpdate(response1);
                        return true;
                    });
                }
            }
            else
            {
                // Nothing is activated here; true only reports that a token was obtained.
                return new ProtocolResult<bool>(true);
            }
        }

        /// <summary>
        /// Uses the default Ralmetra target domain; errorMsg is whatever message the ProtocolResult
        /// carries.
        /// </summary>
        public static bool ActivateExternalAccount(Domain serviceName, out string errorMsg, bool background = true, string username = null)
        {
            ProtocolResult<bool> pr = ActivateExternalAccount(serviceName, background, username);
            errorMsg = pr.ErrorMessage;
            return pr.Result;
        }

        /// <summary>
        /// Requests a token at Pdf level with no username and returns the whole TokenResponse
        /// rather than just the token string.
        /// </summary>
        public static ProtocolResult<TokenResponse> RequestToken(Domain externalServiceName)
        {
            return TryInvoke<TokenResponse>("RequestToken", conn => conn.RequestToken(null, Platform.Instance.NativeLib.getDeviceCode(), externalServiceName, TokenLevel.Pdf));
        }

        /// <summary>
        /// Purchase wins over background: purchase true gives Pay; otherwise background true gives
        /// Background and false gives Interactive. For example, background false with purchase
        /// false requests Interactive.
        /// </summary>
        public static ProtocolResult<string> RequestToken(Domain externalServiceName, string username = null, bool background = true, bool purchase = false)
        {
            return TryInvoke<string>("RequestToken", conn =>
                conn.RequestToken(username, Platform.Instance.NativeLib.getDeviceCode(), externalServiceName,
                    purchase
                        ? TokenLevel.Pay
                        : background
                            ? TokenLevel.Background
                            : TokenLevel.Interactive).Token);
        }

        /// <summary>
        /// Here purchase defaults to true, unlike the overload above, so a call with only a service
        /// name requests a Pay token.
        /// </summary>
        public static string RequestToken(Domain externalServiceName, out string errorMsg, string username = null, bool background = true, bool purchase = true)
        {
            ProtocolResult<string> pr = RequestToken(externalServiceName, username, background, purchase);
            errorMsg = pr.ErrorMessage;
            return pr.Result;
        }

        public static bool ActivateWithToken(string token, Ralmetra.Core.Comm.Domain externalService, out string errorMsg, System.Action<ActivationUnlimitedResponse> customAction, string username = null)
        {
            var reply = ActivateWithToken(token, externalService, customAction, username);
            errorMsg = reply.ErrorMessage;
            return reply.Result;
        }

        /// <summary>
        /// Without a customAction the login stored is UserLogin, or the UserId as text when
        /// UserLogin is null, and the password stored is the token from the response, not the token
        /// passed in. For example, a null UserLogin with UserId 42 stores login "42".
        /// </summary>
        public static ProtocolResult<bool> ActivateWithToken(string token, Ralmetra.Core.Comm.Domain externalService, System.Action<ActivationUnlimitedResponse> customAction = null, string username = null)
        {
            return TryInvoke<bool>("activateDevice", conn =>
            {
                var response = conn.ActivateDevice(Platform.Instance.NativeLib.getDeviceCode(), token, externalService, username);

                if (customAction != null)
                {
                    customAction.Invoke(response);
                    DocDb.Instance.KeyStore.recreate();
                }
                else
                {
                    string login = response.UserLogin ?? response.UserId.ToString();
                    storeUserData(login, response.Token, response.DeviceId, externalService);
                }

                // Runs on both branches, after the credentials or the custom action have been
                // handled.
                SyncManager.Instance.ProcessUnlimitedUpdate(response);
                return true;
            });
        }

        /// <summary>
        /// Throws if already logged in to Ralmetra. Joins loyalty and sets English number
        /// formatting before the account is stored or merged, so those settings stay even if the
        /// later steps fail.
        /// </summary>
        public static ProtocolResult<bool> Register(string user, string pass, string mail, bool acceptLoyalty, bool acceptNewsletter)
        {
            // The check precedes TryInvoke, so this exception reaches the caller instead of
            // becoming an error result.
            if (Config.Instance.IsLoggedInRalmetra)
            {
                throw new InvalidOperationException("already logged in Ralmetra");
            }

            return TryInvoke<bool>("Register", conn =>
            {
                // User and password go as UTF-8 bytes, and the locale comes from the configured
                // country through getLocale.
                var request = new RegistrationRequestExt()
                {
                    DeviceCode = Platform.Instance.NativeLib.getDeviceCode(),
                    Domain = Ralmetra.Core.Comm.Packets.Requests.UserDomain.Ralmetra,
                    Email = mail,
                    Locale = getLocale(),
                    Password = Encoding.UTF8.GetBytes(pass),
                    User = Encoding.UTF8.GetBytes(user),
                    ExtraData = new RegistrationExtra() { AcceptsNewsletter = acceptNewsletter },
                    JoinLoyalty = acceptLoyalty
                };

                using (conn = ConnectionFactory.CoreConnection())
                {
                    // Register's response supplies the DeviceId to store and is the update handed
                    // to SyncManager on both branches below.
                    ActivationUnlimitedResponse response = conn.Register(request);

                    if (request.JoinLoyalty)
                    {
                        Config.Instance.AccountData.IsLoyalUser = true;
                    }

                    // Only the English locale changes the separator and currency symbol; Pl and De
                    // leave the stored values as they were. A country of "FR" falls back to En and
                    // so gets '.' and "€".
                    if (request.Locale == Ralmetra.Core.Comm.Packets.Requests.UserLocale.En)
                    {
                        Config.Instance.AccountData.DecimalSeparator = '.';
                        Config.Instance.AccountData.CurrencySymbol = "€";
                    }

                    // A device that is not yet activated stores the new account directly; an
                    // activated one keeps its device and merges its current account into the new
                    // one.
                    if (!Config.Instance.IsActivated)
                    {
                        storeUserData(user, pass, response.DeviceId);
                        SyncManager.Instance.ProcessUnlimitedUpdate(response);
                        return true;
                    }

                    var mergeReq = new MergeAccountRequest()
                    {
                        TargetAccountDomain = Ralmetra.Core.Comm.Domain.Ralmetra,
                        TargetAccountName = user,
                        TargetAccountPassword = pass,
                        CurrentAccountDomain = Config.Instance.CurrentlyLoggedInDomain,
                        CurrentAccountName = Config.Instance.UserName,
                        CurrentAccountPassword = Config.Instance.Password,
                        DeviceId = Config.Instance.DeviceId,
                    };
                    // The merge result is discarded; SyncManager receives the Register response
                    // instead.
                    conn.MergeAccounts(mergeReq);

                    SyncManager.Instance.ProcessUnlimitedUpdate(response);
                    return true;
                }
            });
        }

        public static bool Register(string user, string pass, string mail, bool acceptLoyalty, bool acceptNewsletter, out string errorMsg)
        {
            errorMsg = null;
            ProtocolResult<bool> pr = Register(user, pass, mail, acceptLoyalty, acceptNewsletter);
            errorMsg = pr.ErrorMessage;
            return pr.Result;
        }

        /// <summary>
        /// Matches only the exact codes "PL" and "DE"; anything else, including null or lower-case
        /// codes, maps to En.
        /// </summary>
        private static Ralmetra.Core.Comm.Packets.Requests.UserLocale getLocale()
        {
            switch (Config.Instance.Country)
            {
                case "PL":
                    return Ralmetra.Core.Comm.Packets.Requests.UserLocale.Pl;
                case "DE":
                    return Ralmetra.Core.Comm.Packets.Requests.UserLocale.De;
                default:
                    return Ralmetra.Core.Comm.Packets.Requests.UserLocale.En;
            }
        }

        /// <summary>
        /// Writes the credentials, device id and domain into Config, and recreates the key store
        /// only when setupUsrData returns true.
        /// </summary>
        private static void storeUserData(string user, string pass, long id, Domain domain = Domain.Ralmetra)
        {
            Log.Verbose(null, "activated, storing data {0} domain: {1}", user, domain);

            if (Config.Instance.setupUsrData(id, user, pass, domain))
            {
                DocDb.Instance.KeyStore.recreate();
            }
            Log.Verbose(null, "activation ok", user);
        }

        /// <summary>
        /// Used by RecoverDeviceId once the server returns the old device code; only that code
        /// reaches Config, through FixDeviceCode.
        /// </summary>
        private static void updateUserData(string user, string pass, long id, string oldActivationCode, long oldDevId, Domain domain = Domain.Ralmetra)
        {
            Log.Verbose(null, "devid recovered, storing data {0} domain: {1}, old code={2}", user, domain, oldActivationCode);

            Config.Instance.FixDeviceCode(oldActivationCode);

            Log.Verbose(null, "user data updated ok", user);
        }

        /// <summary>
        /// Runs the action without opening a connection; every exception becomes a failed
        /// ProtocolResult, and only non-protocol exceptions are logged.
        /// </summary>
        private static ProtocolResult<T> TryInvoke<T>(Func<T> action)
        {
            try
            {
                return new ProtocolResult<T>(action.Invoke());

            }
            catch (ProtocolException e)
            {
                return new ProtocolResult<T>(e);
            }
            catch (Exception e)
            {
                Log.Warning(null, "Activation failed: {0}", e);
                return new ProtocolResult<T>(e);
            }
        }

        /// <summary>
        /// Opens a fresh connection for each call, hands it to the action and disposes it in
        /// finally; comment only labels the log lines. Because both kinds of exception are caught,
        /// callers never see an exception thrown inside the action.
        /// </summary>
        private static ProtocolResult<T> TryInvoke<T>(string comment, Func<ICoreConnection, T> action)
        {
            ICoreConnection conn = null;
            try
            {
                conn = ConnectionFactory.CoreConnection();
                return new ProtocolResult<T>(action.Invoke(conn));
            }
            catch (ProtocolException e)
            {
                Log.Warning(null, "{1} call failed with ProtocolException: {0}", e, comment);
                return new ProtocolResult<T>(e);
            }
            catch (Exception e)
            {
                Log.Warning(null, "{1} call failed: {0}", e, comment);
                return new ProtocolResult<T>(e);
            }
            finally
            {
                if (conn != null)
                    conn.Dispose();
            }
        }

        /// <summary>
        /// Acts only when Config reports the device id as neither valid nor empty, and pass may be
        /// null. Returns true only if the server answers without error, supplies an old device
        /// code, and the device id is valid once that code is applied. Protocol errors yield false;
        /// other exceptions propagate, but the connection is still disposed.
        /// </summary>
        public static bool RecoverDeviceId(string user, string pass, byte[] rawDeviceId)
        {
            ICoreConnection coreConnection = null;
            try
            {
                var usr = Encoding.UTF8.GetBytes(user);
                var pas = pass == null ? null : Encoding.UTF8.GetBytes(pass);

                coreConnection = ConnectionFactory.CoreConnection();

                if (!Config.Instance.IsDeviceIdValidOrEmpty)
                {
                    try
                    {
                        var response = coreConnection.RecoverDeviceId(usr, pas,
                            rawDeviceId,
                            Platform.Instance.NativeLib.getDeviceCode());

                        // An error response, or one without an old device code, falls through to
                        // return false.
                        if (!response.IsError && response.OldDeviceCode != null)
                        {
                            updateUserData(user, pass, response.DeviceId, response.OldDeviceCode, response.OldDeviceId);
                            return Config.Instance.IsDeviceIdValidOrEmpty;
                        }

                    }
                    catch (ProtocolException)
                    {
                        return false;
                    }
                }
                return false;
            }
            finally
            {
                if (coreConnection != null)
                {
                    coreConnection.Dispose();
                }
            }
        }
    }
}
