/*
 * Shared helpers that turn a request into an Option result. HandleSingleRequestWithNotification
 * lets only one request run at a time for a caller-supplied lock and flag, and answers a
 * concurrent call with an error value. Its two overloads differ only in taking a synchronous or a
 * Task-returning request. HandleProtocolError and HandleGeneralError catch exceptions, log them
 * and map them to error values; the managers nest the protocol handler inside the single-request
 * one. All state lives with the caller.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Comm.Packets.Responses;
using Ralmetra.Core.MobiSlim.Exceptions;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Mobile.IoC;
using Optional;

namespace Ralmetra.Kindle.Sync
{
    public static class KindleRequestHandler
    {
        private const string Tag = nameof(KindleRequestHandler);

        /// <summary>
        /// Resolved from the global container on every access, not cached.
        /// </summary>
        private static ILogService LogService => IoCContainer.Instance.Resolve<ILogService>();

        public static IObservable<Option<T, TError>> HandleSingleRequestWithNotification<T, TError>(
            object sync,
            Func<bool> isInProgress,
            Action<bool> notifyInProgress,
            Func<TError> alreadyInProgressError,
            Func<Option<T, TError>> request)
        {
            if (sync == null)
            {
                throw new ArgumentNullException(nameof(sync));
            }

            if (isInProgress == null)
            {
                throw new ArgumentNullException(nameof(isInProgress));
            }

            if (notifyInProgress == null)
            {
                throw new ArgumentNullException(nameof(notifyInProgress));
            }

            if (alreadyInProgressError == null)
            {
                throw new ArgumentNullException(nameof(alreadyInProgressError));
            }

            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // The check and the set share one lock, so two concurrent callers cannot both see
            // false. The losing caller gets an already-completed observable holding
            // alreadyInProgressError(), and request is never called.
            lock (sync)
            {
                if (isInProgress())
                {
                    return Observable.Return(Option.None<T, TError>(alreadyInProgressError()));
                }

                notifyInProgress(true);
            }

            // The flag is cleared in both the onNext and onError handlers of Do, so it resets once
            // the single result arrives or the request throws. Clearing under the same lock keeps
            // it consistent with the check above.
            return ObservableFactory
                .CreateSingle(request)
                .Do(
                    _ =>
                    {
                        lock (sync)
                        {
                            notifyInProgress(false);
                        }
                    },
                    _ =>
                    {
                        lock (sync)
                        {
                            notifyInProgress(false);
                        }
                    });
        }

        public static IObservable<Option<T, TError>> HandleSingleRequestWithNotification<T, TError>(
            object sync,
            Func<bool> isInProgress,
            Action<bool> notifyInProgress,
            Func<TError> alreadyInProgressError,
            Func<Task<Option<T, TError>>> request)
        {
            if (sync == null)
            {
                throw new ArgumentNullException(nameof(sync));
            }

            if (isInProgress == null)
            {
                throw new ArgumentNullException(nameof(isInProgress));
            }

            if (notifyInProgress == null)
            {
                throw new ArgumentNullException(nameof(notifyInProgress));
            }

            if (alreadyInProgressError == null)
            {
                throw new ArgumentNullException(nameof(alreadyInProgressError));
            }

            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            lock (sync)
            {
                if (isInProgress())
                {
                    return Observable.Return(Option.None<T, TError>(alreadyInProgressError()));
                }

                notifyInProgress(true);
            }

            // Same sequence as the synchronous overload; only the request type differs, and it
            // selects the matching CreateSingle overload.
            return ObservableFactory
                .CreateSingle(request)
                .Do(
                    _ =>
                    {
                        lock (sync)
                        {
                            notifyInProgress(false);
                        }
                    },
                    _ =>
                    {
                        lock (sync)
                        {
                            notifyInProgress(false);
                        }
                    });
        }

        public static Option<T, TError> HandleProtocolError<T, TError>(
            Func<Option<T, TError>> request,
            Func<ProtocolException, TError> onProtocolError,
            Func<Exception, TError> onGeneralError)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (onProtocolError == null)
            {
                throw new ArgumentNullException(nameof(onProtocolError));
            }

            if (onGeneralError == null)
            {
                throw new ArgumentNullException(nameof(onGeneralError));
            }

            // ProtocolException must be caught before Exception, or the general clause would take
            // it. Exceptions thrown by onProtocolError or onGeneralError themselves are not
            // caught.
            try
            {
                return request();
            }
            catch (ProtocolException e)
            {
                LogService.Debug(Tag, $"{nameof(HandleProtocolError)} exception: {e}");
                return Option.None<T, TError>(onProtocolError(e));
            }
            catch (Exception e)
            {
                LogService.Debug(Tag, $"{nameof(HandleProtocolError)} exception: {e}");
                return Option.None<T, TError>(onGeneralError(e));
            }
        }

        public static async Task<Option<T, TError>> HandleGeneralError<T, TError>(
            Func<Task<Option<T, TError>>> request,
            Func<Exception, TError> onGeneralError)
        {
            // Because the method is async, these argument exceptions reach the caller through the
            // returned task rather than being thrown at the call.
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            if (onGeneralError == null)
            {
                throw new ArgumentNullException(nameof(onGeneralError));
            }

            try
            {
                // Awaiting inside the try converts both a synchronous throw from request() and a
                // fault of the returned task into onGeneralError's value.
                return await request();
            }
            catch (Exception e)
            {
                LogService.Debug(Tag, $"{nameof(HandleGeneralError)} exception: {e}");
                return Option.None<T, TError>(onGeneralError(e));
            }
        }
    }
}
