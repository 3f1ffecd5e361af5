using System.Collections.Generic;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Store;
using Optional;

namespace Ralmetra.Events.Store
{
    /// <summary>
    /// Messages between the store service (billing) and the store screens, published through the
    /// EventsHub.
    /// </summary>
    public static class StoreEvents
    {
        /// <summary>
        /// The packages a load found, or why there are none.
        /// </summary>
        public class AvailableProductResultReceived
        {
            private AvailableProductResultReceived(Option<IEnumerable<StorePackage>, StoreErrorResponse> result)
            {
                Result = result;
            }

            public Option<IEnumerable<StorePackage>, StoreErrorResponse> Result { get; }

            public static void Publish(Option<IEnumerable<StorePackage>, StoreErrorResponse> result) =>
                EventsHub.Publish(new AvailableProductResultReceived(result));
        }

        /// <summary>
        /// Purchases left from an earlier run are being processed.
        /// </summary>
        public class InitialTransactionProcessing
        {
            private InitialTransactionProcessing(bool inProgress)
            {
                InProgress = inProgress;
            }

            public bool InProgress { get; }

            public static void Publish(bool inProgress) => EventsHub.Publish(new InitialTransactionProcessing(inProgress));
        }

        /// <summary>
        /// A purchase is (or is no longer) being processed.
        /// </summary>
        public class TransactionProcessing
        {
            private TransactionProcessing(bool inProgress)
            {
                InProgress = inProgress;
            }

            public bool InProgress { get; }

            public static void Publish(bool inProgress) => EventsHub.Publish(new TransactionProcessing(inProgress));
        }

        /// <summary>
        /// A restore of an earlier purchase is (or is no longer) running.
        /// </summary>
        public class RestoreProcessing
        {
            private RestoreProcessing(bool inProgress)
            {
                InProgress = inProgress;
            }

            public bool InProgress { get; }

            public static void Publish(bool inProgress) => EventsHub.Publish(new RestoreProcessing(inProgress));
        }

        public class WebPriceListViewRequested
        {
            private static readonly WebPriceListViewRequested Instance = new();

            private WebPriceListViewRequested()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        public class NavigateToDashboardRequest
        {
            private static readonly NavigateToDashboardRequest Instance = new();

            private NavigateToDashboardRequest()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        public class SubscriptionStarted
        {
            private static readonly SubscriptionStarted Instance = new();

            private SubscriptionStarted()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        public class OpenRegulationsRequest
        {
            private static readonly OpenRegulationsRequest Instance = new();

            private OpenRegulationsRequest()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        public class HideAdditionalInfoRequest
        {
            private static readonly HideAdditionalInfoRequest Instance = new();

            private HideAdditionalInfoRequest()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }
    }
}
