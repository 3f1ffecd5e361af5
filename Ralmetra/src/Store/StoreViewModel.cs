using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Events.Store;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Mobile.Sync;
using Ralmetra.ViewModels;
using Optional;
using Optional.Collections;
using Prism.Commands;

namespace Ralmetra.Store
{
    /// <summary>
    /// The native store screen: loads the packages through the store service and follows its
    /// purchase, restore and sign-in states.
    /// </summary>
    public class StoreViewModel : ViewModelBase, IStoreViewModel, IDisposable
    {
        private readonly IStoreService _storeService;
        private readonly CompositeDisposable _subscriptions = new();
        private bool _restoreAfterLoad;

        public StoreViewModel(IContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _storeService = container.Resolve<IStoreService>();
            var userManager = container.Resolve<IUserManager>();

            var transaction = new BehaviorSubject<bool>(_storeService.IsTransactionInProgress);
            var restore = new BehaviorSubject<bool>(_storeService.RestoreInProgress);

            HideInfoCommand = new DelegateCommand(StoreEvents.HideAdditionalInfoRequest.Publish);
            ReloadPackagesCommand = new DelegateCommand(() => LoadPackages(false));
            BuyPackageCommand = new DelegateCommand<StorePackage>(BuyPackage);
            OpenRegulationsCommand = new DelegateCommand(StoreEvents.OpenRegulationsRequest.Publish);
            RestoreSubscriptionCommand = new DelegateCommand(_storeService.RestoreSubscription, () => !ProcessingInProgress);

            EventsHub.EventsStream<StoreEvents.TransactionProcessing>()
                .Subscribe(x => transaction.OnNext(x.InProgress))
                .DisposeWith(_subscriptions);
            EventsHub.EventsStream<StoreEvents.RestoreProcessing>()
                .Subscribe(x => restore.OnNext(x.InProgress))
                .DisposeWith(_subscriptions);
            // A running sign-in counts as both a transaction and a restore in progress.
            transaction.CombineLatest(restore, userManager.OperationInProgress, (t, r, s) => (t || s, r || s))
                .ObserveOnUI()
                .Subscribe(state =>
                {
                    TransactionInProgress = state.Item1;
                    RestoreInProgress = state.Item2;
                    ProcessingInProgress = TransactionInProgress || RestoreInProgress;
                    ((DelegateCommand)RestoreSubscriptionCommand).RaiseCanExecuteChanged();
                })
                .DisposeWith(_subscriptions);
            EventsHub.EventsStream<StoreEvents.AvailableProductResultReceived>()
                .ObserveOnUI()
                .Subscribe(x => OnPackagesReceived(x.Result))
                .DisposeWith(_subscriptions);
        }

        public ICommand HideInfoCommand { get; }
        public ICommand ReloadPackagesCommand { get; }
        public ICommand BuyPackageCommand { get; }
        public ICommand OpenRegulationsCommand { get; }
        public ICommand RestoreSubscriptionCommand { get; }

        private bool _isLoadingPackages;

        public bool IsLoadingPackages
        {
            get => _isLoadingPackages;
            private set => SetProperty(ref _isLoadingPackages, value);
        }

        private Option<StoreErrorResponse> _storeError = Option.None<StoreErrorResponse>();

        public Option<StoreErrorResponse> StoreError
        {
            get => _storeError;
            private set
            {
                _storeError = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(ErrorText));
                RaisePropertyChanged(nameof(CanReload));
            }
        }

        public string ErrorText => StoreError.Map(ToErrorText).ValueOr(string.Empty);

        /// <summary>
        /// Every error but NoAvailablePackages may be retried.
        /// </summary>
        public bool CanReload => StoreError.Map(x => x.Status != Store.StoreError.NoAvailablePackages).ValueOr(false);

        private bool _processingInProgress;

        public bool ProcessingInProgress
        {
            get => _processingInProgress;
            private set => SetProperty(ref _processingInProgress, value);
        }

        private bool _restoreInProgress;

        public bool RestoreInProgress
        {
            get => _restoreInProgress;
            private set => SetProperty(ref _restoreInProgress, value);
        }

        private bool _transactionInProgress;

        public bool TransactionInProgress
        {
            get => _transactionInProgress;
            private set => SetProperty(ref _transactionInProgress, value);
        }

        private Option<StorePackage> _package = Option.None<StorePackage>();

        public Option<StorePackage> Package
        {
            get => _package;
            private set
            {
                _package = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// A load already under way is not started again.
        /// </summary>
        public void LoadPackages(bool restoreAfterLoad = false)
        {
            if (IsLoadingPackages)
            {
                return;
            }

            _restoreAfterLoad = restoreAfterLoad;
            IsLoadingPackages = true;
            _storeService.LoadActivePackages();
        }

        protected virtual void BuyPackage(StorePackage package)
        {
            (package.SomeNotNull().Else(Package)).MatchSome(_storeService.Buy);
        }

        private void OnPackagesReceived(Option<System.Collections.Generic.IEnumerable<StorePackage>, StoreErrorResponse> result)
        {
            IsLoadingPackages = false;
            result.Match(
                packages =>
                {
                    StoreError = Option.None<StoreErrorResponse>();
                    Package = packages.FirstOrNone();
                    if (_restoreAfterLoad)
                    {
                        _restoreAfterLoad = false;
                        _storeService.RestoreSubscription();
                    }
                },
                error => StoreError = error.Some());
        }

        private static string ToErrorText(StoreErrorResponse error)
        {
            switch (error.Status)
            {
                case Store.StoreError.NoNetwork:
                    return StringResources.CatalogueViewNetworkConnectionError;
                case Store.StoreError.NoAvailablePackages:
                    return StringResources.AppStore_NoPackageSignIn;
                case Store.StoreError.MaintenanceOnServerError:
                    return error.Exception.Map(x => x.Message).Filter(x => !string.IsNullOrEmpty(x))
                        .ValueOr(StringResources.AppStore_GeneralError);
                default:
                    return StringResources.AppStore_GeneralError;
            }
        }

        public virtual void Dispose()
        {
            _subscriptions.Clear();
            _storeService.StopObservation();
        }
    }
}
