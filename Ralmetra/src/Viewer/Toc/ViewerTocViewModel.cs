/*
 * Drives the reader's contents panel, with contents, bookmark and quote tabs for an ebook, or the
 * contents tab alone for a sample. Switching tabs sets a pager Position and attaches the chosen
 * list's item-selected stream. The first selection then emits on NavigationRequestedStream or
 * NavigateToFragmentStream and blocks further requests until OnShow clears the flag. Each Position
 * change disables the back command until a throttle turns it on again. OnHide resets to the first
 * tab, and Dispose releases the bookmark and quote view models.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using Ralmetra.Controls;
using Ralmetra.Core.Epub;
using Prism.Commands;
using Prism.Mvvm;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Events;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Optional;
using Optional.Linq;
using Optional.Unsafe;

namespace Ralmetra.Viewer.Toc;

public class ViewerTocViewModel : BindableBase, IViewerTocViewModel, IDisposable
{
    #region Fields

    public const int SwitchTabAnimationMs = 250;
    /// <summary>
    /// The quiet period after CanGoBack turns false before the throttle in InitSubscriptions sets
    /// it back to true.
    /// </summary>
    private static readonly TimeSpan GoBackDisableTimeout = TimeSpan.FromMilliseconds(500);

    private readonly ViewerMode _viewerMode;

    private readonly object _navigationSync = new();
    /// <summary>
    /// Read and set under _navigationSync, so only the first selection after OnShow emits a
    /// navigation. Later selections return early until OnShow resets it.
    /// </summary>
    private volatile bool _navigationRequested;

    /// <summary>
    /// Holds the two CanGoBack subscriptions and is cleared first in Dispose.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
    /// <summary>
    /// Assigning a new disposable disposes the previous one, so only the current tab's list can
    /// request navigation. Assigning Disposable.Empty detaches every list.
    /// </summary>
    private readonly SerialDisposable _itemSelectedSubscription = new SerialDisposable();

    /// <summary>
    /// Some(item) asks to navigate to that contents entry, and None asks to go back.
    /// </summary>
    private readonly ISubject<Option<ViewerTocItemModel>> _navigationRequestedStream = new Subject<Option<ViewerTocItemModel>>();
    private readonly ISubject<ITextFragmentItemModel> _navigateToFragmentStream = new Subject<ITextFragmentItemModel>();

    #endregion

    #region Constructors

    /// <summary>
    /// Order matters here. TocListViewModel must exist before InitEbook or InitSample puts it into
    /// Tabs, and SwitchTab needs the TocTabs they fill. InitSubscriptions runs last, so the
    /// Position and CanGoBack values set during construction happen before the observers are
    /// attached.
    /// </summary>
    public ViewerTocViewModel(Option<Guid> publicationIdOption, Option<ViewerTocItemModel> currentItem, string title)
    {
        if (title == null) throw new ArgumentNullException(nameof(title));

        this.LogDebug("ctor() started");

        _viewerMode = IoCContainer.Instance.Resolve<ISettingsReader>().GetSettings(r => r.Mode);

        TocListViewModel = new TocListViewModel(_viewerMode, currentItem);

        // Some publication id gives the full ebook with bookmarks and quotes; None gives the
        // sample with the contents tab alone.
        publicationIdOption.Match(InitEbook, InitSample);

        SwitchTab(TocTabs.First());

        SwitchTabCommand = new DelegateCommand<SelectableItem<ViewerTocTab>>(SwitchTab);
        // ObservesProperty makes the command re-query CanExecute whenever CanGoBack changes.
        GoBackCommand = new DelegateCommand(RequestNavigationBack, () => CanGoBack).ObservesProperty(() => CanGoBack);

        ShowContent = true;
        Title = title;
        CanGoBack = true;

        InitSubscriptions();

        this.LogDebug("ctor() finished");
    }

    #endregion

    #region Observable properties

    private bool _canGoBack;

    public Mobile.Common.Data.ViewerMode Mode => _viewerMode;

    public bool CanGoBack
    {
        get => _canGoBack;
        private set => SetProperty(ref _canGoBack, value);
    }

    private int _position;

    public int Position
    {
        get => _position;
        private set => SetProperty(ref _position, value);
    }

    private IEnumerable<SelectableItem<ViewerTocTab>> _tocTabs;

    public IEnumerable<SelectableItem<ViewerTocTab>> TocTabs
    {
        get => _tocTabs;
        private set => SetProperty(ref _tocTabs, value);
    }

    private string _title;

    public string Title
    {
        get => _title;
        private set => SetProperty(ref _title, value);
    }

    private SelectableItem<ViewerTocTab> _selectedTab;

    public SelectableItem<ViewerTocTab> SelectedTab
    {
        get => _selectedTab;
        private set => SetProperty(ref _selectedTab, value);
    }

    public bool ShowContent { get; }

    #endregion

    #region Observable streams

    public IObservable<Option<ViewerTocItemModel>> NavigationRequestedStream => _navigationRequestedStream.AsObservable();

    public IObservable<ITextFragmentItemModel> NavigateToFragmentStream => _navigateToFragmentStream.AsObservable();

    #endregion

    #region Observable commands

    public ICommand GoBackCommand { get; }

    public ICommand SwitchTabCommand { get; }
        
    #endregion

    #region ListViewModels

    public TocListViewModel TocListViewModel { get; }

    /// <summary>
    /// Returns null in sample mode and after Dispose, because the option is None there.
    /// </summary>
    public IBookmarkListViewModel BookmarkListViewModel => _bookmarkListViewModelOption.ValueOrDefault();
    private Option<IBookmarkListViewModel> _bookmarkListViewModelOption;

    public IQuoteListViewModel QuoteListViewModel => _quoteListViewModelOption.ValueOrDefault();
    private Option<IQuoteListViewModel> _quoteListViewModelOption;
    
    private IEnumerable<IViewerTab> _tabs;
    public IEnumerable<IViewerTab> Tabs
    {
        get => _tabs;
        private set => SetProperty(ref _tabs, value);
    }

    #endregion

    /// <summary>
    /// For example, switching from the contents tab to quotes moves Position from 0 to 2, which
    /// sets CanGoBack to false. After 500 ms with no further CanGoBack change, the throttle sets it
    /// back to true.
    /// </summary>
    private void InitSubscriptions()
    {
        this.ObserveForChange(x => x.Position)
            .Subscribe(_ => CanGoBack = false)
            .DisposeWith(_subscriptions);

        this.ObserveForChange(x => x.CanGoBack)
            .Where(x => !CanGoBack)
            .Throttle(GoBackDisableTimeout)
            .Subscribe(_ => CanGoBack = true)
            .DisposeWith(_subscriptions);
    }
    
    /// <summary>
    /// The tab list order matches the Position values 0, 1 and 2 used by SetPosition.
    /// </summary>
    private void InitEbook(Guid publicationId)
    {
        TocTabs = CreateTocTabItems();

        _bookmarkListViewModelOption = IoCContainer.Instance.Resolve<IBookmarkListViewModel, Guid>(publicationId).Some();
        _quoteListViewModelOption = IoCContainer.Instance.Resolve<IQuoteListViewModel, Guid>(publicationId).Some();

        Tabs = new List<IViewerTab>
        {
            TocListViewModel,
            BookmarkListViewModel,
            QuoteListViewModel
        };
    }

    /// <summary>
    /// TocTabs keeps this order, and TocTabs.First() is the contents tab, which the constructor,
    /// OnHide and Dispose switch to.
    /// </summary>
    private static IEnumerable<SelectableItem<ViewerTocTab>> CreateTocTabItems()
    {
        return new ObservableCollection<SelectableItem<ViewerTocTab>>(new List<SelectableItem<ViewerTocTab>>
        {
            new SelectableItem<ViewerTocTab>(ViewerTocTab.Toc, StringResources.TocTab, false),
            new SelectableItem<ViewerTocTab>(ViewerTocTab.Bookmarks, StringResources.BookmarksTab, false),
            new SelectableItem<ViewerTocTab>(ViewerTocTab.Quotes, StringResources.QuotesTab, false)
        });
    }

    /// <summary>
    /// The bookmark and quote options stay unset here, so only the contents case of
    /// LoadItemsForSelectedTab may run.
    /// </summary>
    private void InitSample()
    {
        TocTabs = new ObservableCollection<SelectableItem<ViewerTocTab>>(new List<SelectableItem<ViewerTocTab>>
        {
            new SelectableItem<ViewerTocTab>(ViewerTocTab.Toc, StringResources.TocTab, false),
        });

        Tabs = new List<IViewerTab>
        {
            TocListViewModel
        };
    }

    private void RequestNavigationToItem(ViewerTocItemModel itemModel)
    {
        RequestNavigation(itemModel.SomeNotNull());
    }

    private void RequestNavigationBack()
    {
        RequestNavigation(Option.None<ViewerTocItemModel>());
    }

    /// <summary>
    /// The check-and-set under the lock lets only one of two quick selections emit. The winner
    /// detaches the list subscription, re-enables back, and then emits.
    /// </summary>
    private void RequestNavigation(Option<ViewerTocItemModel> itemOrNone)
    {
        this.LogDebug($"{nameof(RequestNavigation)} started");
        lock (_navigationSync)
        {
            if (_navigationRequested) return;

            _navigationRequested = true;
        }
        this.LogDebug($"{nameof(RequestNavigation)} after lock");

        this.LogDebug($"{nameof(RequestNavigation)} assign Disposable.Empty");
        _itemSelectedSubscription.Disposable = Disposable.Empty;
        this.LogDebug($"{nameof(RequestNavigation)} Disposable.Empty assigned");

        // Re-enables back at once, even inside the throttle window that follows a tab switch.
        CanGoBack = true;

        _navigationRequestedStream.OnNext(itemOrNone);
    }

    /// <summary>
    /// SelectedTab is assigned first because SetPosition and LoadItemsForSelectedTab both read it.
    /// </summary>
    private void SwitchTab(SelectableItem<ViewerTocTab> tab)
    {
        SelectedTab = tab;
        SetPosition();
        LoadItemsForSelectedTab();
    }

    private void SetPosition()
    {
        switch (SelectedTab.Item)
        {
            case ViewerTocTab.Toc:
                Position = 0;
                break;
            case ViewerTocTab.Bookmarks:
                Position = 1;
                break;
            case ViewerTocTab.Quotes:
                Position = 2;
                break;
            default:
                throw new ArgumentOutOfRangeException("SelectedTab.Item");
        }
    }

    /// <summary>
    /// This is skipped while a navigation is pending, so a tab switch after a selection attaches
    /// nothing; OnShow calls it again later. The bookmark and quote cases dereference view models
    /// that are null in sample mode.
    /// </summary>
    private void LoadItemsForSelectedTab()
    {
        if (_navigationRequested) return;

        switch (SelectedTab.Item)
        {
            case ViewerTocTab.Toc:
                _itemSelectedSubscription.Disposable = TocListViewModel.ItemSelectedStream.RunInUIObserveOnUI()
                    .Subscribe(RequestNavigationToItem);
                break;
            case ViewerTocTab.Bookmarks:
                _itemSelectedSubscription.Disposable = BookmarkListViewModel.ItemSelectedStream.RunInUIObserveOnUI()
                    .Subscribe(RequestNavigationToFragment);
                BookmarkListViewModel.Init();
                break;
            case ViewerTocTab.Quotes:
                _itemSelectedSubscription.Disposable = QuoteListViewModel.ItemSelectedStream.RunInUIObserveOnUI()
                    .Subscribe(RequestNavigationToFragment);
                QuoteListViewModel.Init();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        // ViewerTocView subscribes to this request type in its constructor.
        UiEvents.SwipeViewCloseAllRequest.Publish();
    }

    /// <summary>
    /// Uses the same gate and flag as RequestNavigation, so a contents request and a fragment
    /// request cannot both be emitted.
    /// </summary>
    private void RequestNavigationToFragment(ITextFragmentItemModel textFragmentItem)
    {
        this.LogDebug($"{nameof(RequestNavigationToFragment)} started");
        lock (_navigationSync)
        {
            this.LogDebug($"{nameof(RequestNavigationToFragment)} in lock");

            if (_navigationRequested) return;

            _navigationRequested = true;
        }

        this.LogDebug($"{nameof(RequestNavigationToFragment)} after lock");

        this.LogDebug($"{nameof(RequestNavigationToFragment)} assign Disposable.Empty");
        _itemSelectedSubscription.Disposable = Disposable.Empty;
        this.LogDebug($"{nameof(RequestNavigationToFragment)} assigned Disposable.Empty");

        CanGoBack = true;

        _navigateToFragmentStream.OnNext(textFragmentItem);
    }

    /// <summary>
    /// Clears the pending flag before reattaching, or LoadItemsForSelectedTab would return early.
    /// </summary>
    public void OnShow()
    {
        this.LogDebug($"{nameof(OnShow)}");

        lock (_navigationSync)
        {
            _navigationRequested = false;
        }

        LoadItemsForSelectedTab();
    }

    /// <summary>
    /// Runs on the UI thread and sets SelectedTab and Position without attaching a list, because
    /// attaching waits for OnShow. The Position change still triggers the CanGoBack
    /// disable-and-throttle cycle.
    /// </summary>
    public void OnHide()
    {
        ObservableFactory.CreateUnit(() =>
            {
                SelectedTab = TocTabs.First();
                SetPosition();
                TocListViewModel.ForceReload();
            })
            .RunInUI()
            .Subscribe();
    }

    /// <summary>
    /// items must not be null, while item may be None when no entry is being read.
    /// </summary>
    public void UpdateToc(IEnumerable<ViewerTocItemModel> items, Option<ViewerTocItemModel> item)
    {
        if (items == null) throw new ArgumentNullException(nameof(items));

        this.LogDebug($"{nameof(UpdateToc)}");

        TocListViewModel.Update(items);
        TocListViewModel.CurrentlyRead = item;
    }

    #region IDisposable

    /// <summary>
    /// Subscriptions are cleared first, so the Position change in SwitchTab no longer drives
    /// CanGoBack. Switching to the contents tab moves the serial subscription off any bookmark or
    /// quote stream before those view models are disposed. The property change notices let bindings
    /// see the now-null list view models.
    /// </summary>
    public void Dispose()
    {
        this.LogDebug("Disposing ListViewModels started");

        _subscriptions.Clear();

        SwitchTab(TocTabs.First());

        _bookmarkListViewModelOption.MatchSome(bookmarkListViewModel => bookmarkListViewModel.Dispose());
        _quoteListViewModelOption.MatchSome(quoteListViewModel => quoteListViewModel.Dispose());

        _bookmarkListViewModelOption = Option.None<IBookmarkListViewModel>();
        _quoteListViewModelOption = Option.None<IQuoteListViewModel>();
        
        RaisePropertyChanged(nameof(BookmarkListViewModel));
        RaisePropertyChanged(nameof(QuoteListViewModel));

        this.LogDebug("Disposing ListViewModels finished");
    }

    #endregion
}
