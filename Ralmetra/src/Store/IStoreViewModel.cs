/*
 * Declares the store screen's state: package loading, an optional store error with its text,
 * transaction and restore flags, and commands for buying, reloading, restoring and showing
 * regulations. LoadPackages takes a restoreAfterLoad flag, so a single call covers loading
 * followed by restoring.
 */
using System.Windows.Input;
using Ralmetra.ViewModels;
using Optional;

namespace Ralmetra.Store
{
    public interface IStoreViewModel : IViewModelBase
    {
        ICommand HideInfoCommand { get; }
        ICommand ReloadPackagesCommand { get; }
        ICommand BuyPackageCommand { get; }
        ICommand OpenRegulationsCommand { get; }
        ICommand RestoreSubscriptionCommand { get; }
        bool IsLoadingPackages { get; }
        Option<StoreErrorResponse> StoreError { get; }
        string ErrorText { get; }
        bool CanReload { get; }
        bool ProcessingInProgress { get; }
        void LoadPackages(bool restoreAfterLoad);

        bool RestoreInProgress { get; }
        bool TransactionInProgress { get; }
        Option<StorePackage> Package { get; }
    }
}
