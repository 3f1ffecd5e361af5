// Stand-in for the platform's billing (the app store's purchase flow that 016's DroidStoreService
// runs over Google Play billing): a plain IStoreService. It offers the packages it is given, and
// every purchase and restore answers unpaid; only SetPaid (a test's own call) lets a purchase pass.
using System;
using System.Collections.Generic;
using System.Linq;
using Optional;
using Ralmetra.Events.Store;
using Ralmetra.Store;

namespace StubBilling
{
    public sealed class BillingStoreService : IStoreService
    {
        private readonly IReadOnlyList<StorePackage> _packages;
        private bool _paid;

        public BillingStoreService(IEnumerable<StorePackage> packages)
        {
            _packages = (packages ?? throw new ArgumentNullException(nameof(packages))).ToList();
        }

        public bool IsObserving { get; private set; }
        public bool IsTransactionInProgress { get; private set; }
        public bool RestoreInProgress { get; private set; }

        /// <summary>Every purchase from now on is paid.</summary>
        public void SetPaid() => _paid = true;

        public void ObserveTransactionQueue() => IsObserving = true;

        public void StopObservation() => IsObserving = false;

        public void LoadActivePackages()
        {
            StoreEvents.AvailableProductResultReceived.Publish(_packages.Count == 0
                ? Option.None<IEnumerable<StorePackage>, StoreErrorResponse>(StoreErrorResponse.NoAvailablePackages())
                : Option.Some<IEnumerable<StorePackage>, StoreErrorResponse>(_packages));
        }

        /// <summary>
        /// Unpaid: the transaction ends and no subscription starts.
        /// </summary>
        public void Buy(StorePackage package)
        {
            if (package == null)
            {
                throw new ArgumentNullException(nameof(package));
            }

            IsTransactionInProgress = true;
            StoreEvents.TransactionProcessing.Publish(true);
            IsTransactionInProgress = false;
            StoreEvents.TransactionProcessing.Publish(false);
            if (_paid)
            {
                StoreEvents.SubscriptionStarted.Publish();
            }
        }

        /// <summary>
        /// Nothing was bought before, so nothing is restored.
        /// </summary>
        public void RestoreSubscription()
        {
            RestoreInProgress = true;
            StoreEvents.RestoreProcessing.Publish(true);
            RestoreInProgress = false;
            StoreEvents.RestoreProcessing.Publish(false);
        }
    }
}
