using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Ralmetra.Mobile.IoC;
using Ralmetra.Navigation;
using Ralmetra.ViewModels;
using Prism.Commands;
using Prism.Navigation;

namespace Ralmetra.Options.Collection;

/// <summary>
/// The collection options sheet, opened with the collection's "CollectionId": its options, or the
/// choice of the collection's titles after the options ask for it. An option carried out, or
/// closing, closes the sheet.
/// </summary>
public class CollectionOptionsViewModel : ViewModelBase, ICollectionOptionsViewModel
{
    private readonly IContainer _container;
    private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
    private IMainCollectionOptionsViewModel _mainOptions;
    private IPublicationChooseViewModel _publicationChoose;
    private ShelfOptionsViewType _viewType;
    private bool _isAnimationEnabled;

    public CollectionOptionsViewModel(IContainer container)
    {
        _container = container ?? throw new ArgumentNullException(nameof(container));
        AppearAnimationEndCommand = new DelegateCommand(() => IsAnimationEnabled = true);
        CloseViewCommand = new DelegateCommand(Close);
    }

    public IMainCollectionOptionsViewModel MainOptions
    {
        get => _mainOptions;
        private set => SetProperty(ref _mainOptions, value);
    }

    public IPublicationChooseViewModel PublicationChoose
    {
        get => _publicationChoose;
        private set => SetProperty(ref _publicationChoose, value);
    }

    public ShelfOptionsViewType ViewType
    {
        get => _viewType;
        private set => SetProperty(ref _viewType, value);
    }

    public bool IsAnimationEnabled
    {
        get => _isAnimationEnabled;
        private set => SetProperty(ref _isAnimationEnabled, value);
    }

    public ICommand AppearAnimationEndCommand { get; }

    public ICommand CloseViewCommand { get; }

    public override void Initialize(INavigationParameters parameters)
    {
        var collectionId = parameters.GetValue<Guid>("CollectionId");
        MainOptions = _container.Resolve<IMainCollectionOptionsViewModel, Guid>(collectionId);
        PublicationChoose = _container.Resolve<IPublicationChooseViewModel, Guid>(collectionId);
        _subscriptions.Add(MainOptions.SelectPublicationRequestStream.Subscribe(_ => ViewType = ShelfOptionsViewType.PublicationSelection));
        _subscriptions.Add(MainOptions.OptionInvokedStream.Subscribe(_ => Close()));
    }

    private void Close()
    {
        _subscriptions.Add(_container.Resolve<IAppNavigationService>().ClosePopup(Constants.Views.CollectionOptionsView).Subscribe());
    }

    public override void Destroy()
    {
        _subscriptions.Dispose();
        MainOptions?.Clear();
        (PublicationChoose as IDisposable)?.Dispose();
    }
}
