using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.IoC;
using Ralmetra.Navigation;
using Ralmetra.Options.Publication.MainOptionsViews;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu;
using Ralmetra.ViewModels;
using Optional;
using Prism.Commands;
using Prism.Navigation;
using static Ralmetra.Events.Options.PublicationOptionEvents;

namespace Ralmetra.Options.Publication;

/// <summary>
/// The publication options sheet, opened with the title's "PublicationId" (and "FromView", and
/// optionally the "SubMenu" to start at): the sub-menus, or the choice of collections after a
/// collection request. A close request closes the sheet and tells that it closed.
/// </summary>
public class PublicationOptionsViewModel : ViewModelBase, IPublicationOptionsViewModel
{
    private readonly IContainer _container;
    private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
    private IMainPublicationOptionsViewModel _mainOptions;
    private ICollectionChooseViewModel _collectionChoose;
    private PublicationOptionsViewType _viewType;
    private bool _isAnimationEnabled;
    private Option<PublicationSubMenuKind> _requestedSubMenu;
    private Guid _publicationId;

    public PublicationOptionsViewModel(IContainer container)
    {
        _container = container ?? throw new ArgumentNullException(nameof(container));
        AppearAnimationEndCommand = new DelegateCommand(() => IsAnimationEnabled = true);
        CloseViewCommand = new DelegateCommand(PublicationOptionsCloseRequest.Publish);
    }

    public IMainPublicationOptionsViewModel MainOptions
    {
        get => _mainOptions;
        private set => SetProperty(ref _mainOptions, value);
    }

    public ICollectionChooseViewModel CollectionChoose
    {
        get => _collectionChoose;
        private set => SetProperty(ref _collectionChoose, value);
    }

    public PublicationOptionsViewType ViewType
    {
        get => _viewType;
        private set => SetProperty(ref _viewType, value);
    }

    public bool IsAnimationEnabled
    {
        get => _isAnimationEnabled;
        private set => SetProperty(ref _isAnimationEnabled, value);
    }

    public Option<PublicationSubMenuKind> RequestedSubMenu
    {
        get => _requestedSubMenu;
        private set => SetProperty(ref _requestedSubMenu, value);
    }

    public ICommand AppearAnimationEndCommand { get; }

    public ICommand CloseViewCommand { get; }

    public override void Initialize(INavigationParameters parameters)
    {
        _publicationId = parameters.GetValue<Guid>("PublicationId");
        var fromView = parameters.ContainsKey("FromView") ? parameters.GetValue<string>("FromView") : string.Empty;
        RequestedSubMenu = parameters.ContainsKey("SubMenu")
            ? parameters.GetValue<PublicationSubMenuKind>("SubMenu").Some()
            : Option.None<PublicationSubMenuKind>();
        MainOptions = new MainPublicationOptionsViewModel(_container, _publicationId, RequestedSubMenu.ValueOr(PublicationSubMenuKind.Main), fromView);

        _subscriptions.Add(EventsHub.EventsStream<SelectCollectionRequest>().Subscribe(_ =>
        {
            CollectionChoose = new CollectionChooseViewModel(_container, _publicationId);
            ViewType = PublicationOptionsViewType.ShelvesSelection;
        }));
        _subscriptions.Add(EventsHub.EventsStream<PublicationOptionsCloseRequest>().Take(1).Subscribe(_ => Close()));
        PublicationOptionsOpened.Publish();
    }

    public override void OnNavigatedTo(INavigationParameters parameters) => MainOptions?.OnNavigatedTo(parameters);

    private void Close()
    {
        _subscriptions.Add(_container.Resolve<IAppNavigationService>().ClosePopup(Constants.Views.PublicationOptionsView)
            .Subscribe(_ => PublicationOptionsClosed.Publish()));
    }

    public override void Destroy()
    {
        _subscriptions.Dispose();
        MainOptions?.Clear();
        (CollectionChoose as IDisposable)?.Dispose();
    }
}
