/*
 * Static helpers that wrap client requests so callers get an Option-shaped result instead of an
 * exception. The single-request helpers test a caller-supplied in-progress check under a lock on
 * the caller's sync object, and answer with the caller's already-in-progress error when it is set.
 * The notifying variants raise the flag before the request and lower it when the resulting
 * observable emits or fails. The error helpers run a request, log any exception at debug level and
 * map a ProtocolException or any other exception to the caller's error value.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Mobile.IoC;
using Optional;

namespace Ralmetra.Mobile.Sync;

public static class RequestHandler
{
    /// <summary>
    /// Resolved from the IoC container on each access rather than cached, so it reflects whatever
    /// is registered at the time of the call.
    /// </summary>
    private static ILogService LogService => IoCContainer.Instance.Resolve<ILogService>();

    private static string Tag => "RequestHandler";

    public static IObservable<Option<T, TError>> HandleSingleRequestWithNotification<T, TError>(object sync, Func<bool> isInProgress,
        Action<bool> notifyInProgress, Func<TError> alreadyInProgressError, Func<Option<T, TError>> request)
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

        // The check and the set happen under one lock on sync, so two callers sharing the same
        // sync object and flag cannot both pass. The same object guards notifyInProgress in the
        // reset callbacks below.
        lock (sync)
        {
            if (isInProgress())
            {
                // A rejected call yields an already-completed sequence holding the error and
                // leaves the flag alone, so the call that set it remains the one that clears it.
                return Observable.Return(Option.None<T, TError>(alreadyInProgressError()));
            }
            notifyInProgress(true);
        }
        // The flag is lowered only in these Do callbacks, on the emitted value or on error, so it
        // stays true until the returned sequence produces one of them.
        return ObservableFactory.CreateSingle(request)
            .Do(_ =>
            {
                lock (sync)
                {
                    notifyInProgress(false);
                }
            }, e =>
            {
                lock (sync)
                {
                    notifyInProgress(false);
                }
            });
    }

    /// <summary>
    /// Here the Option carries only an error: Some(error) means rejection or failure, None means
    /// success as reported by request. The request runs synchronously inside the lock, and this
    /// helper only reads isInProgress and never changes it.
    /// </summary>
    public static Option<TError> HandleSingleRequest<TError>(object sync, Func<bool> isInProgress,
        Func<TError> alreadyInProgressError, Func<Option<TError>> request)
    {
        if (sync == null)
        {
            throw new ArgumentNullException(nameof(sync));
        }

        if (isInProgress == null)
        {
            throw new ArgumentNullException(nameof(isInProgress));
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
                return alreadyInProgressError().Some();
            }
            // Other callers locking the same sync object wait until request returns or throws; an
            // exception from request propagates after the lock is released.
            return request();
        }
    }

    /// <summary>
    /// Same guard as the first overload, but the request is a task factory handed to
    /// ObservableFactory.CreateSingle; the flag is lowered when the sequence emits or errors.
    /// </summary>
    public static IObservable<Option<T, TError>> HandleSingleRequestWithNotification<T, TError>(object sync,
        Func<bool> isInProgress,
        Action<bool> notifyInProgress, Func<TError> alreadyInProgressError, Func<Task<Option<T, TError>>> request)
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
        return ObservableFactory.CreateSingle(request)
            .Do(_ =>
            {
                lock (sync)
                {
                    notifyInProgress(false);
                }
            }, e =>
            {
                lock (sync)
                {
                    notifyInProgress(false);
                }
            });
    }

    /// <summary>
    /// Runs request and turns any exception into None(error). ProtocolException is matched first
    /// and goes to onProtocolError; every other exception goes to onGeneralError. A None already
    /// returned by request passes through unchanged, and an exception thrown by either error
    /// callback is not caught.
    /// </summary>
    public static Option<T, TError> HandleProtocolError<T, TError>(Func<Option<T, TError>> request,
        Func<ProtocolException, TError> onProtocolError, Func<Exception, TError> onGeneralError)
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

        try
        {
            return request();
        }
        catch (ProtocolException exc)
        {
            LogService.Debug(Tag, $"HandleProtocolError exception: {exc}");
            return Option.None<T, TError>(onProtocolError(exc));
        }
        catch (Exception exc)
        {
            LogService.Debug(Tag, $"HandleGeneralError exception: {exc}");
            return Option.None<T, TError>(onGeneralError(exc));
        }
    }

    /// <summary>
    /// Error-only form: because Option&lt;TError&gt; signals failure with Some, exceptions map to
    /// Some(error) here rather than None.
    /// </summary>
    public static Option<TError> HandleProtocolError<TError>(Func<Option<TError>> request,
        Func<ProtocolException, TError> onProtocolError, Func<Exception, TError> onGeneralError)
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
        try
        {
            return request();
        }
        catch (ProtocolException exc)
        {
            LogService.Debug(Tag, $"HandleProtocolError exception: {exc}");
            return Option.Some(onProtocolError(exc));
        }
        catch (Exception exc)
        {
            LogService.Debug(Tag, $"HandleGeneralError exception: {exc}");
            return Option.Some(onGeneralError(exc));
        }
    }

    /// <summary>
    /// Because this method is async, the null checks surface as a faulted task rather than a
    /// synchronous throw. Exceptions are caught both when request() throws directly and when the
    /// awaited task faults.
    /// </summary>
    public static async Task<Option<T, TError>> HandleProtocolError<T, TError>(
        Func<Task<Option<T, TError>>> request, Func<ProtocolException, TError> onProtocolError,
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

        try
        {
            return await request();
        }
        catch (ProtocolException exc)
        {
            LogService.Debug(Tag, $"HandleProtocolError exception: {exc}");
            return Option.None<T, TError>(onProtocolError(exc));
        }
        catch (Exception exc)
        {
            LogService.Debug(Tag, $"HandleGeneralError exception: {exc}");
            return Option.None<T, TError>(onGeneralError(exc));
        }
    }

    /// <summary>
    /// Catches every exception, ProtocolException included, and sends it to onGeneralError after
    /// logging.
    /// </summary>
    public static Option<T, TError> HandleGeneralError<T, TError>(Func<Option<T, TError>> request,
        Func<Exception, TError> onGeneralError)
    {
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
            return request();
        }
        catch (Exception exc)
        {
            LogService.Debug(Tag, $"HandleGeneralError exception: {exc}");
            return Option.None<T, TError>(onGeneralError(exc));
        }
    }

    /// <summary>
    /// Async counterpart: argument errors come back through the returned task, and a faulted task
    /// is mapped to None(error).
    /// </summary>
    public static async Task<Option<T, TError>> HandleGeneralError<T, TError>(
        Func<Task<Option<T, TError>>> request, Func<Exception, TError> onGeneralError)
    {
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
            return await request();
        }
        catch (Exception exc)
        {
            LogService.Debug(Tag, $"HandleGeneralError exception: {exc}");
            return Option.None<T, TError>(onGeneralError(exc));
        }
    }
}
