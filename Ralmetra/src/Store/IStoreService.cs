/*
 * Declares the purchase service. ObserveTransactionQueue and StopObservation bracket transaction
 * listening, around buying, restoring and loading active packages.
 */
namespace Ralmetra.Store
{
    public interface IStoreService
    {
        void ObserveTransactionQueue();
        bool IsTransactionInProgress { get; }
        bool RestoreInProgress { get; }
        void LoadActivePackages();
        void Buy(StorePackage package);
        void RestoreSubscription();
        void StopObservation();
    }
}
