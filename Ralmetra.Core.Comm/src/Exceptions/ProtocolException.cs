/*
 * Builds exceptions for protocol failures that carry an integer error code, an optional server
 * ErrorResponse, and a URL and request id set afterwards. The constructors that take a code or an
 * Errors value run it through GetMessageFromErrorCode to get the base message text. The
 * ErrorResponse constructor passes the response's Error value to one of those constructors and
 * then keeps the response. The packet-pair constructor uses the response packet's Type as the
 * code. Message is built fresh on every read, so setting Url or RequestId after construction still
 * shows up in it.
 */
using Newtonsoft.Json;
using Ralmetra.Core.Comm.Enums;
using Ralmetra.Core.Comm.Packets;
using System;
using System.Linq;

namespace Ralmetra.Core.Comm.Exceptions
{
    public class ProtocolException : Exception
    {
        /// <summary>
        /// Stays 0 unless a code-taking constructor sets it. The string-only and parameterless
        /// constructors leave it at 0. It is protected so subclasses can write it directly.
        /// </summary>
        protected int error;

        /// <summary>
        /// Set only by the ErrorResponse constructor; every other construction path leaves it null.
        /// </summary>
        private ErrorResponse errorResponse;

        /// <summary>
        /// Set only by the packet-pair constructor, and only for the unsupported-protocol-version
        /// code. When it is null, Message falls back to base.Message.
        /// </summary>
        private string _message;
        public int ErrorCode { get { return error; } }
        /// <summary>
        /// A plain cast to the enum, with no validation; a code with no named Errors member still
        /// comes back as that raw numeric value.
        /// </summary>
        public Errors Error { get { return (Errors)ErrorCode; } }
        public ErrorResponse ErrorResponse { get { return errorResponse; } }

        /// <summary>
        /// Appended to Message only when non-null, as " at " followed by the URL.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Override text wins over the base message, then the URL part, then the request id, which
        /// is always appended. Example: base message "Session expired", Url "/sync", RequestId null
        /// gives "Session expired at /sync request-id: ?".
        /// </summary>
        public override string Message => (_message ?? base.Message) + (Url != null ? " at " + Url : "") + " request-id: " + (RequestId ?? "?");

        /// <summary>
        /// When this is null, Message shows "?" in its place rather than dropping the request-id
        /// suffix.
        /// </summary>
        public string RequestId { get; set; }

        /// <summary>
        /// Leaves the code at 0 and the message at the runtime's default exception text.
        /// </summary>
        public ProtocolException()
        { }

        public ProtocolException(string msg) : base(msg)
        {
        }

        /// <summary>
        /// The message lookup has to be a static call because it runs as an argument to the base
        /// constructor, before any instance state exists. The field is assigned afterwards in the
        /// body.
        /// </summary>
        public ProtocolException(int err) : base(GetMessageFromErrorCode(err))
        {
            error = err;
        }

        /// <summary>
        /// Same as the code-only constructor, but also keeps the inner exception.
        /// </summary>
        public ProtocolException(int err, Exception inner) : base(GetMessageFromErrorCode(err), inner)
        {
            error = err;
        }

        public ProtocolException(string msg, Exception inner) : base(msg, inner)
        {
        }

        /// <summary>
        /// Casts the enum to int and chains to the int constructor, so enum and integer callers get
        /// the same message lookup and stored code.
        /// </summary>
        public ProtocolException(Errors err) : this((int)err)
        {
        }

        /// <summary>
        /// Same chaining as the enum-only constructor, with the inner exception passed along.
        /// </summary>
        public ProtocolException(Errors err, Exception inner) : this((int)err, inner)
        {
        }

        /// <summary>
        /// The response's Error value is chosen as the code. It feeds the message lookup through
        /// the chained constructor before this body runs.
        /// </summary>
        public ProtocolException(ErrorResponse errorResponse)
            : this(errorResponse.Error)
        {
            // Stored after the chain completes; this is the only place the ErrorResponse property
            // becomes non-null.
            this.errorResponse = errorResponse;
        }

        /// <summary>
        /// The response packet's Type, widened to int, becomes the error code. The request packet
        /// is read only in the unsupported-version branch below.
        /// </summary>
        public ProtocolException(Packet response, Packet request) : this((int)response.Type)
        {
            // For the unsupported-version code, the request and response protocol versions are put
            // into the override text. Example: request ProtocolVersion 3, response ProtocolVersion
            // 2 gives "Unsupported protocol version: 3. Supported=2". Any other code keeps the
            // lookup text from the chained constructor.
            if (response.Type == (short)Errors.ERR_UNSUPPORTED_PROTOCOL_VER)
                _message = GetMessageFromErrorCode(response.Type) + String.Format(": {0}. Supported={1}", request.ProtocolVersion, response.ProtocolVersion);
        }

        /// <summary>
        /// Turns an error code into message text with one switch over the Errors enum. Every listed
        /// member returns a fixed string; anything else reaches the default branch. Both the int
        /// constructors and the packet-pair constructor depend on it, and it does not throw for
        /// unknown input.
        /// </summary>
        public static string GetMessageFromErrorCode(int err)
        {
            // The int is cast straight to Errors and matched by its underlying value, so a number
            // with no named member simply matches no case.
            switch ((Errors)err)
            {
                case Errors.ERR_AUTH_EXPIRED: return "Session expired";
                case Errors.ERR_CORE_TOO_OLD: return "Core version is too old";
                case Errors.ERR_INVALID_DOC_VERSION: return "Specified document version does not exist";
                case Errors.ERR_INVALID_EXPORT_DATA: return "Invalid export data";
                case Errors.ERR_INVALID_FILTER_ARG: return "Invalid filter argument";
                case Errors.ERR_INVALID_PACKET: return "Invalid packet format";
                case Errors.ERR_INVALID_PLUGIN_FILTER_ARG: return "Invalid plugin filter data";
                case Errors.ERR_NO_CORE_UPDATE: return "No core update available";
                case Errors.ERR_NO_DOC_UPDATE: return "No document update available";
                case Errors.ERR_NO_PLUGIN_UPDATE: return "No plugin update available";
                case Errors.ERR_NO_SUCH_PLUGIN: return "Plugin does not exist";
                case Errors.ERR_NO_UPDATE: return "Update is not available";
                case Errors.ERR_SUBSCRIPTION_EXPIRED: return "Subscription expired";
                case Errors.ERR_UNIMPLEMENTED: return "Unimplemented functionality";
                case Errors.ERR_UNKNOWN_CORE_UPD_VER: return "Unknown core update version";
                case Errors.ERR_UNKNOWN_DOC: return "No such document";
                case Errors.ERR_UNKNOWN_EXPORT_TYPE: return "Unknown export type";
                case Errors.ERR_UNKNOWN_FILTER_TYPE: return "Unknown filter type";
                case Errors.ERR_UNKNOWN_IMPORT_TYPE: return "Unknown import type";
                case Errors.ERR_UNKNOWN_PLUGIN_FILTER_TYPE: return "Unknown plugin filter type";
                case Errors.ERR_UNKNOWN_PLUGIN_VER: return "Plugin version does not exist";
                case Errors.ERR_UNKNOWN_UPD_VER: return "Updater version does not exist";
                case Errors.ERR_UNSUPPORTED_PROTOCOL_VER: return "Unsupported protocol version";
                case Errors.ERR_WRONG_PASS: return "Invalid password or user name";
                case Errors.ERR_NO_SUCH_USER_ITEM: return "No such user item";
                case Errors.ERR_UNKNOWN_DEVICE_TYPE: return "Unknown device version";
                case Errors.ERR_ADDITIONAL_PLUGINS_REQUIRED: return "Additional plugins are required";
                case Errors.ERR_SUB_DOES_NOT_INCLUDE_DEVICE: return "You are not allowed to use this device in subscription";
                case Errors.ERR_DEVICE_NOT_ACTIVATED: return "Device is not activated";
                case Errors.ERR_DEVICE_REGISTERED_WITH_OTHER_USER: return "Device is registered with other user account";
                case Errors.ERR_USER_ACCOUNT_NOT_ACTIVATED: return "User account is not activated. Please follow instructions received in registration email";
                case Errors.ERR_NOT_ENOUGH_MONEY: return "user deposit amount is insufficient";
                case Errors.ERR_NOT_ENOUGH_POINTS: return "user points amount is insufficient";
                case Errors.ERR_DISCOUNT_NOT_ALLOWED: return "discount not allowed";
                case Errors.ERR_GENERAL_ERROR: return "server internal error";
                case Errors.ERR_DUPLICATE_SUBSCRIPTION: return "item have been already bought";
                case Errors.ERR_SERVER_TOO_BUSY: return "server is too busy";
                case Errors.ERR_INVALID_SUBSCRIPTION: return "subscription is not available";
                case Errors.ERR_NO_PRICE_SET: return "price is not set";
                case Errors.ERR_NO_PAGE_INDEX: return "no page index present";
                case Errors.ERR_FULL_SYNC_REQUIRED: return "full synchronization is required";
                case Errors.ERR_REGISTER_EMAIL_INVALID: return "email address is not valid";
                case Errors.ERR_REGISTER_LOGIN_NOT_UNIQUE: return "this login is already used by someone else";
                case Errors.ERR_REGISTER_EMAIL_NOT_UNIQUE: return "this email is already used by someone else";
                case Errors.ERR_REGISTER_PASS_TOO_SHORT: return "password is too short";
                case Errors.ERR_REGISTER_UNKNOWN_DOMAIN: return "unknown user domain";
                case Errors.ERR_REGISTER_UNKNOWN_LOCALE: return "unknown user locale";
                case Errors.ERR_REGISTER_EMPTY_LOGIN: return "no login given";
                case Errors.ERR_REGISTER_FAILED_TO_CREATE_ACCOUNT: return "failed to create account";
                case Errors.ERR_REGISTER_INVALID_LOGIN: return "invalid login";
                case Errors.ERR_REGISTER_LOGIN_TOO_SHORT: return "login too short";
                case Errors.ERR_BAD_COUPON_CODE: return "bad coupon code";
                case Errors.ERR_COUPON_ALREADY_USED: return "code was already used";
                case Errors.ERR_DUPLICATED_FILE_PART: return "file part requested more than once";
                case Errors.ERR_UNKNOWN_FILE_PART: return "specified file part does not exists";
                case Errors.ERR_INVALID_PROMO_CODE: return "promo code is invalid";
                case Errors.ERR_ITEM_NOT_AVAILABLE_AS_UNLIMITED: return "item cannot be purchased in unlimited mode";
                case Errors.ERR_UNLIMITED_EXPIRED: return "unlimited subscription has expired";
                case Errors.ERR_UNLIMITED_REFRESH_REQUIRED: return "unlimited state refresh is required";
                case Errors.ERR_PURCHASED_ITEM_PREPARING: return "item was purchased succesfully and your file is being prepared";
                case Errors.ERR_INVALID_REQ_SIGNATURE: return "invalid request signature";
                case Errors.ERR_NO_UNLIMITED_FOR_DEVICE: return "unlimited service is not available for your device";
                case Errors.ERR_CANNOT_EXTEND: return "cannot extend unlimited subscription";
                case Errors.ERR_INVALID_PERIOD: return "invalid unlimited subscription period";
                case Errors.ERR_DEVICE_ALREADY_ON_BLACKLIST: return "device already on blacklist";
                case Errors.ERR_DEVICE_BLOCKED: return "device blocked";
                case Errors.ERR_DEVICE_IS_NOT_ON_BLACKLIST: return "device is not on blacklist";
                case Errors.ERR_UNLIMITED_DOWNLOAD_LIMIT_REACHED: return "you have reached the single payment period download limit";
                case Errors.ERR_PAYMENT_SERVICE_ERROR: return "payment service error";
                case Errors.ERR_CARD_BLACKLISTED: return "card is blacklisted";
                case Errors.ERR_SECURE3D: return "3D Secure error";
                case Errors.ERR_CARD_EXPIRATION_DATE: return "card expiration date is invalid";
                case Errors.ERR_CARD_NUMBER: return "card number is invalid";
                case Errors.ERR_CARD_CODE: return "card code is invalid";
                case Errors.ERR_CARDHOLDER_DATA: return "card holder data is invalid";
                case Errors.ERR_CARD_TYPE: return "unsupported card type";
                case Errors.ERR_TEMPORARY_PAYMENT_SERVICE_PROBLEM: return "payment service is temporary unavailable";
                case Errors.ERR_CARD_DECLINED: return "card declined";
                case Errors.ERR_DEBIT_DECLINED: return "debit was declined";
                case Errors.ERR_DEBIT_DECLINED_COUNTRY: return "debit declined in your country";
                case Errors.ERR_CARD_EXPIRED: return "card expired";
                case Errors.ERR_TOKEN_REQ_THRESHOLD: return "token requests threshold reached";
                case Errors.ERR_INVALID_TOKEN: return "invalid token";
                case Errors.ERR_NO_BANNER_FOUND: return "no banner found";
                case Errors.ERR_NOT_IN_PLAY: return "not in play";
                case Errors.ERR_TOKEN_EXPIRED: return "token is expired";
                case Errors.ERR_BAD_PHONE_PLAN: return "phone plan is not supported";
                case Errors.ERR_MERGE_BOTH_UNLIMITED: return "unable to merge unlimited accounts";
                case Errors.ERR_MERGE_CONTENT_PROVIDER: return "unable to merge COP accounts";
                case Errors.ERR_MERGE_DEVELOPER: return "unable to merge developer accounts";
                case Errors.ERR_MERGE_GENERAL: return "merge not possible contact support";
                case Errors.ERR_MERGE_RECOVERABLE: return "merge failed please try again later";
                case Errors.ERR_MERGE_RETAILER: return "unable to merge retailer accounts";
                case Errors.ERR_MERGE_INCONSISTENT_DOMAIN: return "inconsistent user domain";
                case Errors.ERR_MERGE_SAME_DOMAIN: return "cannot merge accounts from same domain";
                case Errors.ERR_MERGE_NOT_ALLOWED_IN_TRIAL: return "cannot merge accounts when one of them is in trial state";
                case Errors.ERR_MERGE_ALREADY_LINKED: return "already linked account with that domain";
                case Errors.ERR_EXTERNAL_SERVICE_CALL_FAILED: return "external service call failed";
                case Errors.ERR_EXTERNAL_SERVICE_CALL_REJECTED: return "external service call was rejected";
                case Errors.ERR_REAUTHENTICATE: return "please confirm your identity by logging in";
                case Errors.ERR_NO_AUDIO_SUBSCRIPTION: return "you have no unlimited subscription or your subscription does not allow audio, or your device does not support it";
                case Errors.ERR_INVALID_AUDIO_ID: return "invalid audiobook id";
                case Errors.ERR_AUDIO_MAPPING_NOT_FOUND: return "requested audio mapping not found";
                case Errors.ERR_AUDIO_FILE_NOT_FOUND: return "requested mp3 file does not exist";
                case Errors.ERR_BETATESTER: return "operation failed because your account status is betatester";
                case Errors.ERR_EBOOK_VOICE_NOT_DEFINDED: return "server fault: TTS voice not set";
                case Errors.ERR_TTS_LIMIT_REACHED: return "you have reached your daily TTS limit. Try again tomorrow";
                case Errors.ERR_TTS_LANGUAGE_NOT_SUPPORTED: return "audio generation is not supported for book's language";
                case Errors.ERR_UNL_PAYMENT_IN_RETAIL_NOT_ALLOWED: return "user agreement is not allowed to make additional payments with saved card data";
                case Errors.ERR_EBOOK_AUDIO_FOUND: return "ebook already has audio synced";
                case Errors.ERR_DEVICE_FORBIDDEN: return "access if forbidden on this device";
                case Errors.ERR_TRIAL_PURCHASE_NOT_ALLOWED: return "cannot but trial subscription";
                case Errors.ERR_UNLIMITED_SUBSCRIPTION_PURCHASE_NOT_ALLOWED: return "cannot but unlimited subscription";
                case Errors.ERR_MAINTENANCE: return "Update in progress.";
                case Errors.ERR_CONTENT_DELETED_PERMANENTLY: return "License to sell item has ended and files were permanently removed from the server.";
                // Fallback for codes with no case above. It includes the raw number; for example,
                // a code of 12345 with no case gives "unknown error code 12345".
                default: return "unknown error code " + err.ToString();
            }
        }

    }
}
