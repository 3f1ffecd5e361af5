using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Dialogs;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Common.Events;
using Ralmetra.Kindle.Db;
using Ralmetra.Kindle.Db.DataAccess;
using Ralmetra.Kindle.Db.Publications;
using Ralmetra.Kindle.Db.Unlimited;
using Ralmetra.Kindle.Domain;
using Ralmetra.Kindle.Sync;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Settings.Models;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.UI;
using Ralmetra.Shelf.Kindle.Publication;
using Realms;
using static Ralmetra.Events.Shelf.KindleEvents;

namespace Ralmetra.Shelf.Kindle
{
    /// <summary>
    /// The bookshelf's Kindle mode: the books of the Kindle shelf, narrowed by the active Kindle
    /// filters, each chosen to be on the Kindle or not; synchronizing sends the chosen books that
    /// are not on the Kindle and removes the others that are. Refreshing syncs the Kindle shelf with
    /// the server. With no Kindle paired, turning the mode on opens the pairing instead.
    /// </summary>
    public class KindleBookshelfViewModel : BindableBase, IKindleBookshelfViewModel
    {
        private readonly IContainer _container;
        private readonly IKindleRealmFactory _kindleRealmFactory;
        private readonly IKindlePublicationModelFactory _publicationModelFactory;
        private readonly IKindleTransferHandler _transferHandler;
        private readonly IKindleSyncHandler _syncHandler;
        private readonly ISettingsReader _settingsReader;
        private readonly Realm _realm;
        private readonly Realm _appRealm;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        private bool _kindleModeEnabled;
        private bool _isRefreshing;
        private bool _isTransferring;
        private bool _isConfiguringDevice;
        private bool _showErrorView;
        private string _publicationsLeftText;

        public KindleBookshelfViewModel(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _kindleRealmFactory = container.Resolve<IKindleRealmFactory>();
            _publicationModelFactory = container.Resolve<IKindlePublicationModelFactory>();
            _transferHandler = container.Resolve<IKindleTransferHandler>();
            _syncHandler = container.Resolve<IKindleSyncHandler>();
            _settingsReader = container.Resolve<ISettingsReader>();
            _realm = _kindleRealmFactory.GetInstance();
            EmptyBookshelfViewModel = container.Resolve<IKindleEmptyBookshelfViewModel>();
            ChipsViewModel = container.Resolve<IKindleBookshelfChipsViewModel>();

            ToggleKindleModeCommand = new DelegateCommand(ToggleKindleMode);
            OpenKindleInformationCommand = new DelegateCommand(() => _container.Resolve<IRalmetraDialogService>().ShowKindleShelfInformation().Subscribe());
            OpenFiltersCommand = new DelegateCommand(() => _container.Resolve<IRalmetraDialogService>().ShowKindleShelfFilters().Subscribe());
            SynchronizeCommand = new DelegateCommand(Synchronize);
            RefreshShelfCommand = new DelegateCommand(() => _syncHandler.HandleSync());
            PublicationTappedCommand = new DelegateCommand<IKindlePublicationModel>(model => model.RequestToggleSelection());

            _syncHandler.SyncInProgressStream.ObserveOnUI().Subscribe(syncing =>
            {
                IsRefreshing = syncing;
                if (!syncing) LoadPublications();
            }).DisposeWith(_subscriptions);
            _transferHandler.TransferInProgressStream.ObserveOnUI().Subscribe(transferring => IsTransferring = transferring).DisposeWith(_subscriptions);
            _transferHandler.TransferResultStream.ObserveOnUI().Subscribe(result =>
            {
                ShowErrorView = !result.HasValue;
                LoadPublications();
            }).DisposeWith(_subscriptions);
            var notifications = container.Resolve<IKindlePublicationNotificationService>();
            notifications.PublicationAddedStream.Merge(notifications.PublicationRemovedStream)
                .ObserveOnUI().Subscribe(_ => LoadPublications()).DisposeWith(_subscriptions);
            // The wizard closes: a Kindle it paired is shown at once, the shelf in Kindle mode.
            EventsHub.EventsStream<ConfigureKindleCloseRequested>().ObserveOnUI().Subscribe(_ =>
            {
                IsConfiguringDevice = false;
                KindleModeEnabled = KindleModeEnabled || IsKindlePaired;
                OnBecomeActive();
            }).DisposeWith(_subscriptions);
            EventsHub.EventsStream<KindleConnectionEvents.DeviceDetachedInKindleMode>().ObserveOnUI()
                .Subscribe(_ => KindleModeEnabled = false).DisposeWith(_subscriptions);
            var realmFactory = container.Resolve<IRealmFactory>();
            _appRealm = realmFactory.GetInstance();
            realmFactory.GetRealmRepository<ISettingsRepository>(_appRealm).Account
                .ObserveForChange(account => account.ActiveKindleShelfFilters, false)
                .ObserveOnUI().Subscribe(_ => LoadPublications()).DisposeWith(_subscriptions);
        }

        public ExtendedObservableCollection<IKindlePublicationModel> Publications { get; } = new ExtendedObservableCollection<IKindlePublicationModel>();

        public bool HasPublications => Publications.Any();

        public bool ShowEmptyView => !HasPublications;

        public bool ShowErrorView
        {
            get => _showErrorView;
            private set => SetProperty(ref _showErrorView, value);
        }

        public bool CanShowKindleMode => !_isConfiguringDevice;

        /// <summary>
        /// A Kindle is paired: activated and its folder known.
        /// </summary>
        private bool IsKindlePaired => _kindleRealmFactory.UseRepository<IKindleSettingsRepository, bool>(
            repository => repository.KindleConfig.DeviceId.HasValue && repository.KindleConfig.DeviceRootPath.HasValue);

        public bool KindleModeEnabled
        {
            get => _kindleModeEnabled;
            private set
            {
                if (SetProperty(ref _kindleModeEnabled, value))
                {
                    RaisePropertyChanged(nameof(CanShowKindleFilters));
                }
            }
        }

        public bool CanShowKindleFilters => KindleModeEnabled && IsKindlePaired;

        public bool IsRefreshing
        {
            get => _isRefreshing;
            private set => SetProperty(ref _isRefreshing, value);
        }

        public bool IsTransferring
        {
            get => _isTransferring;
            private set => SetProperty(ref _isTransferring, value);
        }

        public bool IsConfiguringDevice
        {
            get => _isConfiguringDevice;
            private set
            {
                if (SetProperty(ref _isConfiguringDevice, value))
                {
                    RaisePropertyChanged(nameof(CanShowKindleMode));
                }
            }
        }

        /// <summary>
        /// How many more books the subscription lets the Kindle get; empty when it sets no limit.
        /// </summary>
        public string PublicationsLeftText
        {
            get => _publicationsLeftText;
            private set => SetProperty(ref _publicationsLeftText, value);
        }

        public IKindleEmptyBookshelfViewModel EmptyBookshelfViewModel { get; }

        public IKindleBookshelfChipsViewModel ChipsViewModel { get; }

        public ICommand ToggleKindleModeCommand { get; }

        public ICommand OpenKindleInformationCommand { get; }

        public ICommand OpenFiltersCommand { get; }

        public ICommand SynchronizeCommand { get; }

        public ICommand RefreshShelfCommand { get; }

        public ICommand PublicationTappedCommand { get; }

        public void OnBecomeActive()
        {
            LoadPublications();
            EmptyBookshelfViewModel.UpdateEmptyView();
            PublicationsLeftText = _kindleRealmFactory.UseRepository<IKindleUnlimitedInfoRepository, string>(
                repository => repository.GetCurrent().DownloadsLeft.Map(left => left.ToString()).ValueOr(string.Empty));
        }

        private void ToggleKindleMode()
        {
            if (KindleModeEnabled || IsKindlePaired)
            {
                KindleModeEnabled = !KindleModeEnabled;
                OnBecomeActive();
                return;
            }

            var dialogs = _container.Resolve<IRalmetraDialogService>();
            if (dialogs.CanConfigureKindleDialogBeOpened())
            {
                IsConfiguringDevice = true;
                dialogs.ShowConfigureKindle(new NavigationParameters()).Subscribe();
            }
        }

        private void LoadPublications()
        {
            var filters = _settingsReader.GetSettings((IAccountSettings account) => account.ActiveKindleShelfFilters);
            var publications = _kindleRealmFactory.GetRealmRepository<IKindlePublicationRepository>(_realm)
                .GetAllShelvePublications()
                .Where(publication => IsShown(publication.DeviceStatus, filters));
            Publications.Clear();
            foreach (var model in _publicationModelFactory.BuildFromPublications(publications))
            {
                Publications.Add(model);
            }

            RaisePropertyChanged(nameof(HasPublications));
            RaisePropertyChanged(nameof(ShowEmptyView));
        }

        /// <summary>
        /// A book is shown when the filter of its state on the Kindle is active; a book sent to
        /// the Kindle counts as loaded on it, one taken off it (once downloaded) as removed from it.
        /// </summary>
        private static bool IsShown(KindleDevicePublicationStatus status, KindleShelfFilterKind filters) => status switch
        {
            KindleDevicePublicationStatus.New => filters.HasFlag(KindleShelfFilterKind.New),
            KindleDevicePublicationStatus.RemovedFromDevice or KindleDevicePublicationStatus.WasAlreadyDownloadedInUnlimited => filters.HasFlag(KindleShelfFilterKind.RemovedFromDevice),
            KindleDevicePublicationStatus.LoadedOnDevice or KindleDevicePublicationStatus.PublicationAtDevice => filters.HasFlag(KindleShelfFilterKind.LoadedOnDevice),
            KindleDevicePublicationStatus.InPreparing => filters.HasFlag(KindleShelfFilterKind.InPreparing),
            _ => true
        };

        private void Synchronize()
        {
            var toDownload = Publications.Where(model => model.IsSelected && !model.IsLoadedOnDevice).Select(model => model.Publication.RemoteId).ToList();
            var toDelete = Publications.Where(model => !model.IsSelected && model.IsLoadedOnDevice).Select(model => model.Publication.RemoteId).ToList();
            if (toDownload.Count == 0 && toDelete.Count == 0)
            {
                return;
            }

            _transferHandler.HandleTransfer(KindleTransferRequest.DownloadAndDelete(toDownload, toDelete));
        }

        public void Dispose()
        {
            _subscriptions.Dispose();
            ChipsViewModel.Dispose();
            _realm.Dispose();
            _appRealm.Dispose();
        }
    }
}
