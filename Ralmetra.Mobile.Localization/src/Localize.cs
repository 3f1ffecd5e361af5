/*
 * Turns exceptions into localized messages and looks up resource strings with fallbacks and plural
 * forms. GetExceptionMessage tries four sources in order: type and message-text rules in
 * TryToGetErrorMessage, then message prefixes mapped to "protocol_" resource keys, then the
 * injected native translator, and finally a generic unknown-error text that may also log a report.
 * The first one that yields a value wins. A single instance is created lazily from the IoC
 * container, and SetLocale remembers the last culture so that listeners hear only of real changes.
 */
namespace Ralmetra.Mobile.Localization;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Core.Comm;
using Core.Comm.Enums;
using Core.Comm.Exceptions;
using Core.Comm.Packets.Responses.Unlimited.Management;
using Core.Utils.Client.Extensions;
using Exceptions;
using IoC;
using Optional;
using Common.Exceptions;
using HttpException = Core.Comm.Exceptions.HttpException;

public class Localize : BaseLocalize, ILocalize
{
    /// <summary>
    /// Constants compared with the lowercased copy of a message must be lowercase to match. Those
    /// compared with the raw e.Message, such as SendingRequestError, MessageResponseError and
    /// MessageDNS, match case-sensitively.
    /// </summary>
    private const string MessageNetwork = "no such host is known";
    private const string MessageNetwork2 = "nameresolutionfailure";
    private const string MessageNetwork3 = "(no route to host)";
    private const string MessageNetwork4 = "failed to access remote url";
    private const string MessageNetwork5 = "unable to resolve host";
    private const string MessageNetwork6 = "failed to connect";
    private const string MessageNetwork7 = "connection reset by peer";
    private const string MessageTimeout = "operation timed out";
    private const string MessageTimeout2 = "the request timed out";
    private const string MessageTimeout3 = "connection timed out";
    private const string MessageTimeout4 = "read failure";
    private const string MessageTimeout5 = "Unable to write data to the transport connection";
    private const string MessageTimeout6 = "connect timed out";
    private const string MessageTimeout7 = "timeout";
    private const string MessageFailedToConnect = "failed to connect";
    private const string MessageAlreadyBought = "item have been already bought";
    private const string MessageDNS = "dns name";
    private const string MessageResponseError = "Unknown response protocol version";
    private const string MessageTLSError = "The authentication or decryption has failed";
    private const string MessageServerInternalError = "server internal error";
    private const string LoginTakenError = "this login is already used by someone else";
    private const string EmailTakenError = "this email is already used by someone else";
    private const string InvalidPasswordOrLogin = "Invalid password or user name";
    private const string InvalidLogin = "invalid login";
    private const string PasswordIsTooShort = "password is too short";
    private const string ContentInPreparation = "item was purchased succesfully and your file is being prepared";
    private const string SendingRequestError = "An error occurred while sending the request";
    private const string InconsistentUserDomain = "inconsistent user domain";
    private const string CannotMergeAccountsWhenOneOfThemIsInTrialState = "cannot merge accounts when one of them is in trial state";
    private const string FailedToCreateAccount = "failed to create account";
    private const string DeviceIsRegisteredWithOtherUserAccountError = "Device is registered with other user account";
    private const string SessionExpiredError = "Session expired";
    private const string UnableToMergeUnlimitedAccountsError = "unable to merge unlimited accounts";
    private const string DiskFullError = "disk full";
    private const string TaskCancelledError = "a task was canceled";
    private const string NetworkSubsystemDownError = "network subsystem is down";
    private const string InputStringFormatError = "input string was not in a correct format";

    /// <summary>
    /// In GetInfectionText, counts from 5 to 21 always take the "1" form, whatever their last
    /// digit. For example, 12, 13 and 14 end in 2, 3 or 4 but still use "1".
    /// </summary>
    private const int MinMany = 5;
    private const int MaxMany = 21;

    /// <summary>
    /// Resolved once, in the constructor. It is consulted only when neither the built-in rules nor
    /// the protocol patterns give a message.
    /// </summary>
    private readonly INativeErrorTranslator _nativeErrorTranslator;

    /// <summary>
    /// Private, so instances come only from Instance, which passes IoCContainer.Instance. An
    /// INativeErrorTranslator must be resolvable the first time Instance is read.
    /// </summary>
    private Localize(IContainer container)
    {
        _nativeErrorTranslator = container.Resolve<INativeErrorTranslator>();
    }

    /// <summary>
    /// Compared exactly and case-sensitively with e.Message in TryToGetErrorMessage, where it maps
    /// to err_save_failed.
    /// </summary>
    public string ErrorHashFailed => "hash_failed";

    /// <summary>
    /// Starts as null, so the first SetLocale call always notifies, because culture.Equals(null) is
    /// false.
    /// </summary>
    private CultureInfo _lastLocale;

    public override CultureInfo GetCurrentCultureInfo() => CultureInfo.CurrentUICulture;

    /// <summary>
    /// Listeners are notified only when the UI culture differs from the one seen at the last call.
    /// </summary>
    public override void SetLocale()
    {
        var culture = GetCurrentCultureInfo();
        if (!culture.Equals(_lastLocale))
        {
            _lastLocale = culture;
            NotifyLocaleChange();
        }
    }

    /// <summary>
    /// A null exception gives an empty string. sendReportWhenUnknown affects only the final
    /// unknown-error fallback. The inner exception of an AggregateException is resolved through
    /// this method with the default value, true.
    /// </summary>
    public string GetExceptionMessage(Exception e, bool sendReportWhenUnknown = true)
    {
        if (e == null)
        {
            return string.Empty;
        }

        // Each stage runs only if the one before it gave None. MessageFromProtocolException gives
        // None when no matching "protocol_" resource exists, and the translator is asked only
        // after that.
        return TryToGetErrorMessage(e)
            .ValueOr(() => MessageFromProtocolException(e)
                .Match(message => message,
                    () => _nativeErrorTranslator.Translate(e)
                        .ValueOr(() => UnknownErrorMessage(e, sendReportWhenUnknown))));
    }

    /// <summary>
    /// Lowercases the message before matching. For example, "The request timed out" becomes "the
    /// request timed out", matches the EndsWith check, and gives protocol_connection_timeout.
    /// Anything unmatched is reported as a generic network error.
    /// </summary>
    private static string GetWebExceptionMessage(Exception e)
    {
        var msg = e.Message != null ? e.Message.ToLower() : string.Empty;

        if (msg.EndsWith(MessageTimeout2))
            return StringResources.protocol_connection_timeout;

        if (msg.Contains(NetworkSubsystemDownError))
            return StringResources.NetworkSubsystemDownError;

        if (msg.Contains(InputStringFormatError))
            return StringResources.InputStringFormatError;

        return StringResources.err_network;
    }

    /// <summary>
    /// The checks run in order and the first match wins, so type-based checks take precedence over
    /// message-text checks.
    /// </summary>
    private Option<string> TryToGetErrorMessage(Exception e)
    {
        // Cancellations are reported as a network error.
        if (e is OperationCanceledException)
        {
            return Option.Some(StringResources.err_network);
        }

        // Only InnerException, the first inner exception, is considered. If it is null, the
        // recursive call returns an empty string.
        if (e is AggregateException)
        {
            var inner = e.InnerException;

            return Option.Some(GetExceptionMessage(inner));
        }

        if (e is System.Net.WebException)
        {
            return Option.Some(GetWebExceptionMessage(e));
        }

        // Index-out-of-range and null-reference exceptions whose Source contains this assembly
        // name are treated as network failures.
        if (e is IndexOutOfRangeException && e.Source.Contains("Ralmetra.Core.Comm.Http"))
        {
            return Option.Some(StringResources.err_network);
        }

        if (e is NullReferenceException && e.Source.Contains("Ralmetra.Core.Comm.Http"))
        {
            return Option.Some(StringResources.err_network);
        }

        if (e is ProtocolException pe && pe.Error == Errors.ERR_MERGE_NOT_ALLOWED_IN_TRIAL)
        {
            return Option.Some(StringResources.protocol_cannot_merge_accounts_when_one_of_them_is_in_trial_state);
        }

        if (e is ProtocolException pe1 && pe1.Error == Errors.ERR_CONTENT_DELETED_PERMANENTLY)
        {
            return Option.Some(StringResources.BookLicenseExpiredDownloadImpossible);
        }

        // Only status codes 403 and 404 are mapped here. Other codes fall through to the message
        // checks below.
        if (e is DownloadHttpException ex)
        {
            switch (ex.StatusCode)
            {
                case 403:
                    return Option.Some(StringResources.DownloadHttpErrorMessage);
                case 404:
                    return Option.Some(StringResources.DownloadHttpErrorMessage);
            }
        }

        // Status 555 uses the server's own message when it is present, and otherwise the default
        // maintenance text.
        if (e is HttpException he && he.Status == (System.Net.HttpStatusCode)555)
        {
            return Option.Some(!string.IsNullOrEmpty(he.Message)
                ? he.Message
                : StringResources.DefaultMaintenanceOnServerErrorMessage);
        }

        // A null message returns Some(empty), which ends the whole chain. No protocol lookup,
        // translator call or unknown-error report happens.
        if (e.Message == null)
        {
            return Option.Some(string.Empty);
        }

        // The lowercased copy serves the substring checks. Checks made directly on e.Message stay
        // case-sensitive.
        var msg = e.Message.ToLower();

        if (e is System.IO.IOException && msg.Contains(DiskFullError))
        {
            return Option.Some(StringResources.DiskFullError);
        }

        if (e is TaskCanceledException && msg.Contains(TaskCancelledError))
        {
            return Option.Some(StringResources.TaskCanceledError);
        }

        if (e.Message.StartsWith(SendingRequestError))
        {
            return Option.Some(StringResources.sending_request_error);
        }

        if (e.Message == ErrorHashFailed)
        {
            return Option.Some(StringResources.err_save_failed);
        }

        if (e.Message.StartsWith(MessageResponseError))
        {
            return Option.Some(StringResources.protocol_server_internal_error);
        }

        if (e.Message.StartsWith(MessageDNS))
        {
            return Option.Some(StringResources.err_network);
        }

        // The type is matched by name rather than by type reference. After lowercasing, the
        // message must equal "no such host is known" exactly.
        if (e.GetType().Name == "SocketException" &&
            msg == MessageNetwork)
        {
            return Option.Some(StringResources.err_network);
        }

        if (msg.Contains(MessageTimeout4))
        {
            return Option.Some(StringResources.protocol_connection_timeout);
        }

        // This check comes before the general "timeout" check, so "Connection timed out" gives
        // err_network rather than protocol_connection_timeout.
        if (msg.Contains(MessageTimeout3))
        {
            return Option.Some(StringResources.err_network);
        }

        if (msg == MessageNetwork4)
        {
            return Option.Some(StringResources.err_network);
        }

        if (msg.StartsWith(MessageNetwork5))
        {
            return Option.Some(StringResources.err_network);
        }

        // MessageNetwork6 has the same text as MessageFailedToConnect, so any message starting
        // with it stops here as a network error.
        if (msg.StartsWith(MessageNetwork6))
        {
            return Option.Some(StringResources.err_network);
        }

        if (msg.Contains(MessageNetwork7))
        {
            return Option.Some(StringResources.err_network);
        }

        if (msg.StartsWith(MessageTimeout6))
        {
            return Option.Some(StringResources.protocol_connection_timeout);
        }

        // Catches any remaining message containing "timeout". For example, "Timeout waiting for
        // reply" gives protocol_connection_timeout.
        if (msg.Contains(MessageTimeout7))
        {
            return Option.Some(StringResources.protocol_connection_timeout);
        }

        // A socket timeout wrapped one level deep, with the exact message "operation timed out" or
        // "the request timed out", is reported as a timeout.
        if (e.InnerException != null && IsSocketTimeoutException(e.InnerException))
        {
            return Option.Some(StringResources.protocol_connection_timeout);
        }

        // Resolves "failed to connect" through GetProtocolExceptionMessage, which builds the key
        // "protocol_failed_to_connect". If that resource is missing, txt is null and the method
        // returns None.
        if (e.InnerException != null &&
            e.InnerException.GetType().Name == "SocketException" &&
            e.InnerException.Message.StartsWith(MessageTimeout5, StringComparison.OrdinalIgnoreCase))
        {
            var txt = GetProtocolExceptionMessage(MessageFailedToConnect);
            if (txt != null)
                return Option.Some(txt);
        }

        // None lets GetExceptionMessage move on to the protocol-pattern lookup.
        return Option.None<string>();
    }

    private static bool IsSocketTimeoutException(Exception e)
    {
        if (e.GetType().Name != "SocketException")
        {
            return false;
        }

        var msg = e.Message.ToLower();
        return msg == MessageTimeout || msg == MessageTimeout2;
    }

    /// <summary>
    /// Wraps e so that the report carries the original exception as its inner exception. The
    /// wrapper's checks pass because the message is non-blank, and GetExceptionMessage has already
    /// returned for a null e.
    /// </summary>
    private string UnknownErrorMessage(Exception e, bool sendReport = true)
    {
        if (sendReport)
        {
            this.LogReport(new UnknownErrorException("Unknown error", e), "Unknown error message");
        }

        return StringResources.UnknownErrorMessage;
    }

    /// <summary>
    /// Applies only when the raw message starts with pattern, matched case-sensitively. The pattern
    /// itself, not the full message, becomes the resource key, and the result is None if that
    /// resource is missing.
    /// </summary>
    private Option<string> TryExtractProtocolMessage(Exception e, string pattern)
    {
        return e.Message
            .SomeWhen(s => s.StartsWith(pattern))
            .FlatMap(s => GetProtocolExceptionMessage(pattern).SomeNotNull());
    }

    /// <summary>
    /// Tried in list order against the raw message. The first prefix whose resource resolves
    /// supplies the text.
    /// </summary>
    private static readonly IReadOnlyCollection<string> ProtocolMessagePatterns = new List<string>
    {
        MessageServerInternalError, ContentInPreparation, MessageAlreadyBought, MessageFailedToConnect,
        MessageTLSError, LoginTakenError, EmailTakenError, InvalidPasswordOrLogin, InvalidLogin,
        PasswordIsTooShort, InconsistentUserDomain, CannotMergeAccountsWhenOneOfThemIsInTrialState,
        FailedToCreateAccount, DeviceIsRegisteredWithOtherUserAccountError, SessionExpiredError,
        UnableToMergeUnlimitedAccountsError
    };

    /// <summary>
    /// Matched against the lowercased message in GetProtocolExceptionMessage to reduce it to a
    /// canonical key. For example, "Failed to connect: refused" becomes "failed to connect", giving
    /// the key protocol_failed_to_connect.
    /// </summary>
    private static readonly IReadOnlyCollection<string> ProtocolMessageLowerPatterns = new List<string>
    {
        MessageFailedToConnect, MessageAlreadyBought, CannotMergeAccountsWhenOneOfThemIsInTrialState,
        FailedToCreateAccount
    };

    /// <summary>
    /// If no pattern resolves, the whole message is used as the key with spaces turned into
    /// underscores. For example, "Bad token" becomes "protocol_Bad_token".
    /// </summary>
    private Option<string> MessageFromProtocolException(Exception e)
    {
        foreach (var pattern in ProtocolMessagePatterns)
        {
            var txt = TryExtractProtocolMessage(e, pattern);
            if (txt.HasValue)
            {
                return txt;
            }
        }

        return GetProtocolExceptionMessage(e.Message.Replace(" ", "_")).SomeNotNull();
    }

    /// <summary>
    /// Returns the first pattern that msg starts with, so the order of the list decides ties.
    /// </summary>
    private Option<string> MatchLeftPattern(string msg, IEnumerable<string> patterns)
    {
        foreach (string pattern in patterns)
        {
            if (msg.StartsWith(pattern))
            {
                return Option.Some(pattern);
            }
        }

        return Option.None<string>();
    }

    /// <summary>
    /// Messages starting with "there was no endpoint" short-circuit to err_network. Other messages
    /// are normalized and turned into a "protocol_" key. The result is null when msg is empty or
    /// the resource is missing.
    /// </summary>
    public string GetProtocolExceptionMessage(string msg)
    {
        if (string.IsNullOrEmpty(msg))
        {
            return null;
        }

        // test is used only for prefix checks. msg keeps its original case for the key unless a
        // pattern replaces it.
        var test = msg.ToLower();
        if (test.StartsWith("there was no endpoint"))
        {
            return StringResources.err_network;
        }

        if (msg.StartsWith(MessageServerInternalError))
        {
            msg = MessageServerInternalError;
        }

        if (msg.StartsWith(MessageTLSError))
        {
            msg = MessageFailedToConnect;
        }

        MatchLeftPattern(test, ProtocolMessageLowerPatterns).MatchSome(pattern => msg = pattern);

        // Adds a prefix to the normalized message. For example, "inconsistent user domain"
        // resolves through the key "protocol_merge_inconsistent_user_domain".
        if (test.StartsWith(InconsistentUserDomain))
        {
            msg = "merge_" + msg;
        }

        var key = "protocol_" + msg.Replace(" ", "_");
        var text = GetText(key);

        // A resource whose value equals its own key is replaced by the generic protocol_error
        // text. A missing resource stays null.
        if (key == text)
        {
            text = StringResources.protocol_error;
        }

        return text;
    }

    /// <summary>
    /// Builds the key "_protocol_...". GetText strips the leading underscore for the lookup, while
    /// the comparison with the key still uses the prefixed form. found stays false when msg is
    /// empty.
    /// </summary>
    public string GetProtocolExceptionMessage(string msg, string defaultText, out bool found)
    {
        found = false;

        if (string.IsNullOrEmpty(msg))
        {
            return null;
        }

        return GetText("_protocol_" + msg.Replace(" ", "_"), defaultText, out found);
    }

    /// <summary>
    /// Chooses a plural-form suffix. A count of 1 gives "0". Counts of 0 and 5 to 21 give "1".
    /// Other counts ending in 2, 3 or 4 give "2", for example 22 or 103, and the rest give "1", for
    /// example 25 or 101.
    /// </summary>
    public string GetInfectionText(string key, int count)
    {
        if (count == 1)
        {
            return GetText(key + "0");
        }

        if (count == 0 || (count >= MinMany && count <= MaxMany))
        {
            return GetText(key + "1");
        }

        var counter = count.ToString();
        if (!counter.EndsWith("2") && !counter.EndsWith("3") && !counter.EndsWith("4"))
        {
            return GetText(key + "1");
        }

        return GetText(key + "2");
    }

    /// <summary>
    /// Strips leading underscores before the lookup. A null key or a missing resource gives null.
    /// </summary>
    public string GetText(string key)
    {
        if (key == null)
        {
            return null;
        }

        return StringResources.ResourceManager.GetString(key.TrimStart('_'));
    }

    /// <summary>
    /// Tries key first, then treats defaultText as a key. If both fail, the literal defaultText is
    /// returned. For example, GetText("x", "Retry") with neither resource present gives "Retry".
    /// </summary>
    public string GetText(string key, string defaultText)
    {
        string res = GetText(key);
        if (res == null || res == key)
        {
            res = GetText(defaultText);
        }

        if (string.IsNullOrEmpty(res) || res == defaultText)
        {
            res = defaultText;
        }

        return res;
    }

    /// <summary>
    /// Same fallback as the overload above. found becomes false only when the literal defaultText
    /// is returned; it stays true when defaultText resolved as a resource key.
    /// </summary>
    public string GetText(string key, string defaultText, out bool found)
    {
        found = true;
        string res = GetText(key);
        if (res == null || res == key)
        {
            res = GetText(defaultText);
        }

        if (string.IsNullOrEmpty(res) || res == defaultText)
        {
            found = false;
            res = defaultText;
        }

        return res;
    }

    /// <summary>
    /// The default Lazy&lt;T&gt; mode builds the instance once, even when several threads read it
    /// at the same time.
    /// </summary>
    public static ILocalize Instance => LazyInstance.Value;

    private static readonly Lazy<ILocalize> LazyInstance = new Lazy<ILocalize>(
        () => new Localize(IoCContainer.Instance));

    /// <summary>
    /// None, and any outcome not listed in the switch, gives KindleUnexpectedErrorOccured.
    /// </summary>
    public string GetKindleDeviceRecycleErrorMessage(Option<RecycleRequestOutcome> outcome)
    {
        return outcome.Map(o =>
            {
                switch (o)
                {
                    case RecycleRequestOutcome.NoRecycleAttemptsLeft:
                        return StringResources.KindleRecycleError_NoRecycleAttemptsLeft;
                    case RecycleRequestOutcome.DeviceNotFound:
                        return StringResources.KindleRecycleError_DeviceNotFound;
                    case RecycleRequestOutcome.DeviceRegisteredWithOtherUser:
                        return StringResources.KindleRecycleError_DeviceRegisteredWithOtherUser;
                    case RecycleRequestOutcome.UserHasNoUnlimited:
                        return StringResources.KindleRecycleError_UserHasNoUnlimited;
                    case RecycleRequestOutcome.InvalidUnlimitedState:
                        return StringResources.KindleRecycleError_InvalidUnlimitedState;
                    case RecycleRequestOutcome.RecycleNotAllowedInTrial:
                        return StringResources.KindleRecycleError_RecycleNotAllowedInTrial;
                    case RecycleRequestOutcome.NoVictimFound:
                        return StringResources.KindleRecycleError_NoVictimFound;
                    default:
                        return StringResources.KindleUnexpectedErrorOccured;
                }
            })
            .ValueOr(StringResources.KindleUnexpectedErrorOccured);
    }
}
