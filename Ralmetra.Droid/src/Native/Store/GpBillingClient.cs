using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.BillingClient.Api;
using Android.Content;
using Ralmetra.Core.Utils.Client.Extensions;
using Optional;
using Optional.Unsafe;

#pragma warning disable 4014

namespace Ralmetra.Droid.Native.Store
{
    /// <summary>
    /// Keeps one shared Play Billing connection. Sync guards the state, and ConnectToGpEvent
    /// ensures only one connect attempt runs at a time.
    /// </summary>
    public static class GpBillingClient
    {
        // zmiana synchronizacji na 'observer pattern' spowodowalaby niezalezne od nas dzialanie listener'a co moze prowadzic do blednego zachowania w programu w sytuacji braku dalszej utraty alive/connected przez billingclienta 
        static readonly AutoResetEvent ConnectToGpEvent = new AutoResetEvent(true);
        private static readonly object Sync = new object();

        private static Option<BillingClient> _billingClient;
        public static bool IsConnected => _isConnected;
        private static volatile bool _isConnected;

        /// <summary>
        /// The purchases listener is applied when a client is built, so SetupHandler must run
        /// before the first Connect for purchases to be delivered.
        /// </summary>
        private static Option<Action<BillingResult, IList<Purchase>>> _handler;

        /// <summary>
        /// Zwraca true jeśli udało się nawiązać połączenie z InAppBilling.
        /// </summary>
        public static async Task<bool> WithConnectedClient(Action<BillingClient> action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            // A failed connection or an exception thrown by the action both give false, so callers
            // cannot tell the two apart.
            return (await Connect()).WithoutException().Match(
                client =>
                {
                    try
                    {
                        action(client);
                        return true;
                    }
                    catch (Exception e)
                    {
                        nameof(GpBillingClient).LogWarning(nameof(WithConnectedClient), e);
                        return false;
                    }
                },
                () => false);
        }

        public static async Task<bool> WithConnectedClient(Func<BillingClient, Task> action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            return await (await Connect()).WithoutException().MatchAsync(
                async client =>
                {
                    try
                    {
                        await action(client);
                        return true;
                    }
                    catch (Exception e)
                    {
                        nameof(GpBillingClient).LogWarning(nameof(WithConnectedClient), e);
                        return false;
                    }
                },
                () => false);
        }

        /// <summary>
        /// The method returns 2nd argument (defaultValue) if Exception occurs.
        /// </summary>
        /// <param name="action">"Action passed in 1st argument must be called if the client is connected. It's allowed to read the data associated with the client without acquiring a lock. It means that You can't change the value of `billingClient` in the action because it isn't necessarily running with the lock acquired."</param>
        public static async Task<T> WithConnectedClient<T>(Func<BillingClient, T> action, T defaultValue)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            // Null is rejected because defaultValue is what every failure path returns.
            if (defaultValue == null)
                throw new ArgumentNullException(nameof(defaultValue));

            try
            {
                // Unlike the other overloads, exceptions from the action are caught here by the
                // outer try.
                return (await Connect()).Match(
                    action,
                    _ => defaultValue);
            }
            catch (Exception e)
            {
                nameof(GpBillingClient).LogWarning(nameof(WithConnectedClient), e);
                return defaultValue;
            }
        }

        /// <summary>
        /// The method returns 2nd argument (defaultValue) if Exception occurs.
        /// </summary>
        /// <param name="action">"Action passed in 1st argument must be called if the client is connected. It's allowed to read the data associated with the client without acquiring a lock. It means that You can't change the value of `billingClient` in the action because it isn't necessarily running with the lock acquired."</param>
        public static async Task<T> WithConnectedClient<T>(Func<BillingClient, Task<T>> action, T defaultValue)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            if (defaultValue == null)
                throw new ArgumentNullException(nameof(defaultValue));

            return await (await Connect()).WithoutException().MatchAsync(
                async client =>
                {
                    try
                    {
                        T result = await action(client);
                        return result;
                    }
                    catch (Exception e)
                    {
                        nameof(GpBillingClient).LogWarning(nameof(WithConnectedClient), e);
                        return defaultValue;
                    }
                },
                () => defaultValue);
        }

        public static void SetupHandler(Action<BillingResult, IList<Purchase>> handler)
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));

            _handler = handler.Some();
        }

        /// <summary>
        /// Returns the cached client when connected. Otherwise it builds a fresh client, with the
        /// failure code on error, or Error when an exception is thrown.
        /// </summary>
        public static async Task<Option<BillingClient, BillingResponseCode>> Connect()
        {
            lock (Sync)
            {
                if (_isConnected)
                {
                    return Option.Some<BillingClient, BillingResponseCode>(_billingClient.ValueOrFailure());
                }
            }

            // Concurrent callers queue here and each one reconnects in turn. The cached-client
            // check is not repeated after the wait, so a waiter replaces a client that was just
            // connected.
            ConnectToGpEvent.WaitOne();

            // Any previous client is disposed before the new one is built, so only one listener is
            // ever registered.
            _billingClient.MatchSome(c => c.Dispose());
            _billingClient = Option.None<BillingClient>();

            BillingClient.Builder builder = BillingClient.NewBuilder(Application.Context);
            _handler.MatchSome(handler => builder.SetListener(handler));
            // Play Billing requires pending purchases to be enabled, otherwise the client cannot
            // be built.
            builder.EnablePendingPurchases();

            BillingClient client = builder.Build();

            try
            {
                BillingResult result =
                    await client.StartConnectionAsync(OnDisconnected);
                
                nameof(GpBillingClient).LogDebug($"{nameof(Connect)} result:{result.ResponseCode}");

                lock (Sync)
                {
                    _isConnected = result.ResponseCode == BillingResponseCode.Ok;

                    if (!_isConnected)
                    {
                        client.Dispose();
                        return Option.None<BillingClient, BillingResponseCode>(result.ResponseCode);
                    }

                    _billingClient = client.Some();
                }

                return Option.Some<BillingClient, BillingResponseCode>(client);
            }
            catch (Exception e)
            {
                nameof(GpBillingClient).LogWarning(nameof(Connect), e);
                return Option.None<BillingClient, BillingResponseCode>(BillingResponseCode.Error);
            }
            finally
            {
                // Always signalled, even on failure or exception, so later Connect calls never
                // stay blocked.
                ConnectToGpEvent.Set();
            }
        }

        /// <summary>
        /// Called by the billing service when it drops the connection, and forces the next call to
        /// reconnect.
        /// </summary>
        static void OnDisconnected()
        {
            nameof(GpBillingClient).LogDebug(nameof(OnDisconnected));

            lock (Sync)
            {
                _isConnected = false;
                _billingClient.Dispose();
                _billingClient = Option.None<BillingClient>();
            }
        }

        /// <summary>
        /// Ends the connection explicitly before dropping it, unlike OnDisconnected, where the
        /// service has already disconnected.
        /// </summary>
        public static void Clear()
        {
            lock (Sync)
            {
                _billingClient.MatchSome(client => client.EndConnection());
                _billingClient.Dispose();
                _billingClient = Option.None<BillingClient>();
                _isConnected = false;
            }
        }
    }
}
