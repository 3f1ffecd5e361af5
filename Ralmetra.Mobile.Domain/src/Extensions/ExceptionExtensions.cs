/*
 * Classifies exceptions for calling code. Predicates test protocol error codes, HTTP statuses,
 * message text or exception types, and helpers turn exceptions into localized or login-specific
 * messages. The localizer, native error translator and native exception helper are resolved from
 * the IoC container on each call. ToLoadAudioContentException maps protocol errors from audio
 * loading onto this namespace's domain exceptions and returns the input unchanged otherwise. Every
 * public method throws ArgumentNullException on null input.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Ralmetra.Core.Comm.Enums;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common.Exceptions;
using Ralmetra.Mobile.Domain.Exceptions;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Optional;

namespace Ralmetra.Mobile.Domain.Extensions
{
    public static class ExceptionExtensions
    {
        private const string DiskFullMessage = "Disk full";
        /// <summary>
        /// These codes are matched as substrings of exception messages, not parsed as status codes,
        /// so any message containing the digits matches.
        /// </summary>
        private const string InvalidLoginOrPasswordCode = "403";
        private const string NetworkIsUnreachableCode = "Network is unreachable";
        private const string ConnectionTimeoutCode = "408";

        /// <summary>
        /// Passes true as the localizer's second argument, whereas IsUnknownError passes false.
        /// </summary>
        public static string LocalizedExceptionMessage(this Exception e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            return IoCContainer.Instance.Resolve<ILocalize>().GetExceptionMessage(e, true);
        }

        public static bool IsWrongPasswordError(this Exception e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            return e is ProtocolException pe && pe.Error is Errors.InvalidLoginUsernameOrPassword;
        }

        public static bool IsProtocolException(this Exception e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            return e is ProtocolException;
        }

        public static bool IsContentPreparingError(this Exception e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            return e is ProtocolException protocol && protocol.Error is Errors.ContentNotPrepared;
        }
        
        public static bool IsContentDeletedPermanentlyError(this Exception e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            return e is ProtocolException protocol && protocol.Error is Errors.ForbiddenActionOnTrashedDocument;
        }

        public static bool IsDiskFullException(this Exception e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // Both conditions must hold: an IOException and a message containing the disk-full
            // text, compared case-insensitively under the current culture.
            // IsNetworkConnectionError relies on this to exclude disk-full IO errors.
            return e is IOException && e.Message.Contains(DiskFullMessage, StringComparison.CurrentCultureIgnoreCase);
        }

        public static bool IsMaintenanceError(this Exception e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // 555 is outside the standard HTTP codes, so it is cast into HttpStatusCode; only an
            // HttpException with exactly this status matches.
            const HttpStatusCode maintenanceCode = (HttpStatusCode)555;
            return e is HttpException httpE && httpE.Status == maintenanceCode;
        }

        public static bool IsDownloadHttpForbiddenError(this Exception e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            // Only DownloadHttpException is examined, so another exception type carrying a 403
            // status does not match.
            return e is DownloadHttpException downloadE && downloadE.StatusCode is 403;
        }

        public static bool IsDownloadHttpNotFoundError(this Exception e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            return e is DownloadHttpException downloadE && downloadE.StatusCode is 404;
        }

        /// <summary>
        /// Each call also logs a warning with the localized message and the exception. The result
        /// is true only when that message equals the unknown-error resource string.
        /// </summary>
        public static bool IsUnknownError(this Exception e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            string errorMessage = IoCContainer.Instance.Resolve<ILocalize>()
                .GetExceptionMessage(e, false);
            LogExtensions.LogWarning(nameof(ExceptionExtensions), errorMessage, e);
            return errorMessage == StringResources.UnknownErrorMessage;
        }

        /// <summary>
        /// Candidates are taken in order: a login message from the exception itself, then one from
        /// its inner exception, then the native error translator, and last the localized message.
        /// </summary>
        public static string GetLoginExceptionMessage(this Exception exception)
        {
            if (exception is null)
            {
                throw new ArgumentNullException(nameof(exception));
            }

            Option<string> innerError = Optional.OptionExtensions.SomeNotNull(exception.InnerException)
                .FlatMap(e => e.TryCastExceptionToLoginMessage());

            Option<string> messageFromException = exception.TryCastExceptionToLoginMessage()
                .Else(innerError);

            Option<string> messageFromNativeErrorTranslator =
                IoCContainer.Instance.Resolve<INativeErrorTranslator>()
                    .Translate(exception);

            // ValueOr takes an eagerly built argument, so the translator always runs, and the
            // localizer runs whenever the translator returns none, even if an earlier candidate
            // already has a value.
            return messageFromException.ValueOr(
                messageFromNativeErrorTranslator.Match(
                    error => error,
                    () => IoCContainer.Instance.Resolve<ILocalize>()
                        .GetExceptionMessage(exception, true)
                )
            );
        }

        /// <summary>
        /// Maps known transport and protocol failures to resource strings and returns none for
        /// anything else, including an HttpRequestException whose message holds neither code.
        /// </summary>
        private static Option<string> TryCastExceptionToLoginMessage(this Exception e)
        {
            switch (e)
            {
                case HttpRequestException httpE:
                {
                    // 403 is tested before 408, so a message containing both yields the
                    // invalid-login text.
                    if (httpE.Message.Contains(InvalidLoginOrPasswordCode))
                    {
                        return Option.Some(StringResources.LoginInvalidErrorOrPassword);
                    }

                    if (httpE.Message.Contains(ConnectionTimeoutCode))
                    {
                        return Option.Some(StringResources.protocol_connection_timeout);
                    }

                    break;
                }
                case WebException webE when webE.Message.Contains(NetworkIsUnreachableCode):
                    return Option.Some(StringResources.protocol_failed_to_connect);
                case TimeoutException:
                    return Option.Some(StringResources.protocol_connection_timeout);
                case ProtocolException { Error: Errors.InvalidSecurityToken }:
                    return Option.Some(StringResources.protocol_invalid_token);
            }

            return Option.None<string>();
        }

        /// <summary>
        /// A ProtocolException whose error has a domain counterpart is wrapped in it, with the
        /// original as the inner exception and the id in the message; any other error or exception
        /// type is returned as the same instance. For example, ContentNotFound with id 42 gives an
        /// AudioNotFoundException mentioning 42.
        /// </summary>
        public static Exception ToLoadAudioContentException(this Exception e, long audioRemoteId)
            => e switch
            {
                null => throw new ArgumentNullException(nameof(e)),
                ProtocolException p => p.Error switch
                {
                    Errors.MappingNotFound =>
                        new MappingNotFoundException(audioRemoteId, e),
                    Errors.ContentNotFound =>
                        new AudioNotFoundException(audioRemoteId, e),
                    Errors.ServerInternalError =>
                        new ServerInternalErrorException(audioRemoteId, e),
                    Errors.ContentBoughtBuyAttributeTimeOut =>
                        new ItemAlreadyBoughtException(audioRemoteId, e),
                    Errors.UnlimitedStateRefreshRequired =>
                        new RequireUnlimitedStateRefreshException(e, audioRemoteId),
                    _ => e
                },
                _ => e
            };

        public static bool IsItemAlreadyBoughtError(this Exception e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            return e is ProtocolException { Error: Errors.ContentBoughtBuyAttributeTimeOut };
        }

        public static bool IsRequireUnlimitedStateRefreshError(this Exception e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            return e is ProtocolException { Error: Errors.UnlimitedStateRefreshRequired };
        }

        /// <summary>
        /// Socket errors count as network errors, and so do IO errors that are not disk-full;
        /// everything else, including a disk-full IOException, is decided by the native exception
        /// helper.
        /// </summary>
        public static bool IsNetworkConnectionError(this Exception e) =>
            e switch
            {
                null => throw new ArgumentNullException(nameof(e)),
                _ when e is SocketException => true,
                _ when e is IOException && !IsDiskFullException(e) => true,
                _ => IoCContainer.Instance.Resolve<INativeExceptionHelper>()
                    .IsNativeNetworkError(e)
            };

        public static bool HasSslHandshakeInnerException(this Exception e)
        {
            if (e is null)
            {
                throw new ArgumentNullException(nameof(e));
            }

            return IoCContainer.Instance.Resolve<INativeExceptionHelper>()
                .HasSslHandshakeInnerException(e);
        }
    }
}
