using Ralmetra.Dialogs;
using Ralmetra.Handlers;
using Ralmetra.Main;
using Ralmetra.Mobile.Common.App;
using Ralmetra.Mobile.Domain;
using Ralmetra.Mobile.Domain.Collections;
using Ralmetra.Mobile.Domain.Publications;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Sync;
using Ralmetra.Navigation;
using Ralmetra.Options.Collection;
using Ralmetra.Options.Publication;
using Ralmetra.Options.Publication.MainOptionsViews;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.OptionList;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Rating;
using Ralmetra.Publication;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Collection;
using Ralmetra.Shelf.Filters;
using Ralmetra.Shelf.Publication;
using Ralmetra.ViewModels;
using Ralmetra.Views;
using Microsoft.Maui.Controls;
using Mopups.Interfaces;
using Mopups.Services;

namespace Ralmetra
{
    /// <summary>
    /// The app's own registrations, called by ContainerIniter.RegisterCommonDependencies: one
    /// navigation service over the Mopups popup stack, the app's event handlers (started by
    /// EventHandlers.Init), the resolver synchronizer, the app-state notifications, the stored app info and the screens'
    /// view models. Pages are registered as Page under their name in Constants.Views.
    /// </summary>
    public static class AppModuleConfiguration
    {
        public static void ConfigureContainer(IContainer container)
        {
            container.RegisterConstant(MopupService.Instance);
            var navigation = new System.Lazy<AppNavigationService>(() => new AppNavigationService(container));
            container.RegisterType<IAppNavigationService>(() => navigation.Value);
            container.RegisterType<IHandleEvent>(() => UnableToDecryptStreamHandler.Instance, nameof(UnableToDecryptStreamHandler));

            var resolverSynchronizer = new System.Lazy<ResolverSynchronizer>(() => new ResolverSynchronizer(container));
            container.RegisterType<IResolverSynchronizer>(() => resolverSynchronizer.Value);
            container.RegisterType<IAppStateNotificationService>(() => AppStateNotificationService.Instance);
            container.RegisterType<IAppStateNotificationController>(() => AppStateNotificationService.Instance);
            container.RegisterType<IAppInfoStorage>(() => new AppInfoStorage(container.Resolve<IAppInfoService>()));
            container.RegisterType<IWelcomeViewModel>(() => new WelcomeViewModel(container));
            container.RegisterType<Page>(() => new WelcomeView(container.Resolve<IWelcomeViewModel>()), Constants.Views.WelcomeView);
            container.RegisterType(() => new MainViewModel(container));
            container.RegisterType<Page>(() => new MainView(container.Resolve<MainViewModel>()), Constants.Views.MainView);
            var collectionService = new System.Lazy<CollectionService>(() => new CollectionService(container));
            container.RegisterType<ICollectionService>(() => collectionService.Value);
            container.RegisterType<ISyncRequestService>(() => SyncRequestService.Instance);
            container.RegisterType<ISyncRequestController>(() => SyncRequestService.Instance);
            container.RegisterType<ICoverService>(() => CoverService.Create(container));
            container.RegisterType<IPublicationMetaService>(() => PublicationMetaService.Create(container));
            container.RegisterType<IPublicationRatingService>(() => PublicationRatingService.Create(container));
            container.RegisterType<IPublicationRemoveWorkflow>(() => new PublicationRemoveWorkflow(container));
            container.RegisterType<IPublicationModelFactory>(() => new PublicationModelFactory(container));
            container.RegisterType<ISteadyPublicationCoverModel, SteadyPublicationCoverModel>();
            container.RegisterType<IFilterChipModel, FilterChipModel>();
            var chipModelFactory = new System.Lazy<FiltersChipModelFactory>(() => new FiltersChipModelFactory());
            container.RegisterType<IFiltersChipModelFactory>(() => chipModelFactory.Value);
            container.RegisterType<IShelfFilterModel, ShelfFilterModel>();
            container.RegisterType<IShelfFilterViewModel>(() => new ShelfFiltersViewModel(container));
            container.RegisterType<ICollectionNameEditModel>(() => new CollectionNameEditModel(container));
            container.RegisterType<ICollectionDetailsViewModel>(() => new CollectionDetailsViewModel(container));
            container.RegisterType<IBookshelfViewModel>(() => new BookshelfViewModel(container));
            container.RegisterType<IBookshelfTabViewModel>(() => new BookshelfTabViewModel(container));
            container.RegisterType<ISubMenuFlowController>(() => new SubMenuFlowController(container));
            container.RegisterType<IOptionListViewModel, OptionListViewModel>();
            container.RegisterType<IRatingViewModel, RatingViewModel>();
            container.RegisterType<IPublicationOptionsViewModel>(() => new PublicationOptionsViewModel(container));
            container.RegisterType<IMainCollectionOptionsViewModel, MainCollectionOptionsViewModel>();
            container.RegisterType<IPublicationChooseViewModel, PublicationChooseViewModel>();
            container.RegisterType<ICollectionOptionsViewModel>(() => new CollectionOptionsViewModel(container));
        }
    }
}
