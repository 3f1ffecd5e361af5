/*
 * Runs a caller's action against a newly created catalogue connection and disconnects it
 * afterward, with one overload for synchronous actions and one for actions returning a Task. A
 * ProtocolException carrying the wrong-password error publishes
 * SynchronizeEvents.WrongPasswordError before being rethrown. Other exceptions pass through
 * unchanged.
 */
using System;
using System.Threading.Tasks;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Comm.Exceptions;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Sync.Connection;

namespace Ralmetra.Mobile.Sync.Extensions
{
    public static class ConnectionFactoryExtensions
    {
        public static T WithCatalogueConnection<T>(this IConnectionFactory factory,
            Func<IExtendedCatalogueConnection, T> action)
        {
            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // A new connection is created for each call and is never shared between callers.
            var connection = factory.CreateCatalogue();
            try
            {
                return action(connection);
            }
            catch (ProtocolException ex)
            {
                if (ex.Error == Core.Comm.Enums.Errors.ERR_WRONG_PASS)
                {
                    SynchronizeEvents.WrongPasswordError.Publish();
                }
                // A bare throw rethrows the original exception with its stack trace, so callers
                // still see the protocol error after the event fires.
                throw;
            }
            finally
            {
                // Runs whether the action returns or throws, so the connection is disconnected on
                // every path.
                connection.Disconnect();
            }
        }
        
        public static async Task<T> WithCatalogueConnection<T>(this IConnectionFactory factory,
            Func<IExtendedCatalogueConnection, Task<T>> action)
        {
            if (factory == null)
            {
                throw new ArgumentNullException(nameof(factory));
            }
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            var connection = factory.CreateCatalogue();
            try
            {
                // Awaiting inside the try makes faults of the returned task reach the catch, and
                // delays Disconnect until the task has finished.
                return await action(connection);
            }
            catch (ProtocolException ex)
            {
                if (ex.Error == Core.Comm.Enums.Errors.ERR_WRONG_PASS)
                {
                    SynchronizeEvents.WrongPasswordError.Publish();
                }
                throw;
            }
            finally
            {
                connection.Disconnect();
            }
        }
    }
}
