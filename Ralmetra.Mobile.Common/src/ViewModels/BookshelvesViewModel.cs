/*
 * Builds the list of items a bookshelf screen shows and turns taps, dialog answers and mode
 * changes into calls on the shelf, download and rating services. The current view (mode, filter,
 * selected collection or book, toggled ids) lives in one State object. Moving into a collection or
 * into picking mode pushes a copy of it onto a stack, and PopViewState restores that copy. Every
 * change that affects the list ends in RequestItemsRefresh, which sends a signal through a
 * Subject. The task-pool subscriber then starts DoRefreshItems, which queries IBookShelfService
 * for the current mode and filter and replaces Items under a lock. Property changes go out through
 * PropertyChanged and are repeated on PropertyChangedStream, and dialog results come back as
 * observable callbacks that usually end in another refresh request.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.AudioPlayer.Services;
using Ralmetra.Mobile.Common.Bookshelves;
using Ralmetra.Mobile.Common.Bookshelves.Models;
using Ralmetra.Mobile.Common.Comm;
using Ralmetra.Mobile.Common.Dialogs;
using Ralmetra.Mobile.Common.Download;
using Ralmetra.Mobile.Common.Settings;
using Ralmetra.Mobile.Common.Settings.Network;
using Ralmetra.Mobile.Common.Sync;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Core.Utils.Client.Extensions;
using ValidatorResult = Ralmetra.Mobile.Dialogs.ValidatorResult;

namespace Ralmetra.Mobile.Common.ViewModels
{
    /// <summary>
    /// View model behind the bookshelf screen; it keeps the current view in a State object and
    /// rebuilds Items on a background thread whenever a refresh is requested.
    /// </summary>
    public class BookshelvesViewModel : IBookshelvesViewModel, INotifyPropertyChanged
	{
		private readonly ILogService _logService;
	    private readonly IRalmetraDialogService _dialogService;
	    private readonly ISyncManager _syncManager;
	    private readonly IConfigWrapper _configWrapper;
	    private readonly IPublicationNavigationService _publicationNavigationService;
	    private readonly IScheduleProvider _scheduleProvider;
	    private readonly IBookShelfService _bookShelfService;
	    private readonly IBookDownloadService _bookDownloadService;
	    private readonly IActivationService _activationService;
	    private readonly IBookRatingService _bookRatingService;

        /// <summary>
        /// Uses the runtime type name, so a subclass logs under its own name.
        /// </summary>
        protected string Tag => GetType().ToString();

		private string _currentCollectionName;

        /// <summary>
        /// The one limit checked both when a collection is created and when one is renamed.
        /// </summary>
        public int MaxCollectionNameLength { get; } = 30;

        /// <summary>
        /// Guards every read and write of _items; ShowNewCollectionDialog takes it too while
        /// searching Items for a new collection.
        /// </summary>
        private readonly object _itemsSync = new object();
        /// <summary>
        /// Earlier views, newest on top; PushViewState adds to it and PopViewState takes from it,
        /// both under _statesLock.
        /// </summary>
        private readonly Stack<State> _states = new Stack<State>();

        /// <summary>
        /// All view properties read and write through this object, so PopViewState swaps the whole
        /// view at once by replacing it, and no PropertyChanged is raised for the values that
        /// change.
        /// </summary>
        private State _state = new State();
		private readonly object _statesLock = new object();

		/// <summary>
		/// Counts DoRefreshItems calls that have incremented it but not yet entered
		/// _refreshItemsLock; the constructor's subscriber starts a new refresh only while it is
		/// below 1, because a waiting refresh reads the view state only after it gets the lock.
		/// </summary>
		private long _refreshItemsWaitingThreads = 0;
		/// <summary>
		/// Source of the newest refresh; each DoRefreshItems cancels the previous one so an older
		/// refresh that has not yet published returns without assigning Items.
		/// </summary>
		private CancellationTokenSource _refreshItemCancellationTokenSrc;
	    /// <summary>
	    /// Serializes the body of DoRefreshItems so only one list is built at a time.
	    /// </summary>
	    private readonly object _refreshItemsLock = new object();
        
	    /// <summary>
	    /// Each OnNext is one refresh request; RequestItemsRefresh is its only producer here.
	    /// </summary>
	    private readonly ISubject<Unit> _refreshItemsRequestStream = new Subject<Unit>();
        /// <summary>
        /// Carries the name from each PropertyChanged event; exposed as PropertyChangedStream.
        /// </summary>
        private readonly Subject<string> _propertyChangedSubject = new Subject<string>();

        /// <summary>
        /// Stores the services, wires the refresh pipeline and the sync, activation and
        /// property-change subscriptions, then asks for the first list.
        /// </summary>
        public BookshelvesViewModel(ILogService logService,
	        IRalmetraDialogService dialogService,
            ISyncManager syncManager,
	        IConfigWrapper configWrapper,
            IPublicationNavigationService publicationNavigationService,
	        IScheduleProvider scheduleProvider,
	        IBookShelfService bookShelfService,
	        IBookDownloadService bookDownloadService,
	        IActivationService activationService,
	        IBookRatingService bookRatingService)
		{
			_logService = logService;
            _dialogService = dialogService;
            _syncManager = syncManager;
            _configWrapper = configWrapper;
            _publicationNavigationService = publicationNavigationService;
            _scheduleProvider = scheduleProvider;
            _bookShelfService = bookShelfService;
            _bookDownloadService = bookDownloadService;

			_scheduleProvider = scheduleProvider;

		    _activationService = activationService;
		    _bookRatingService = bookRatingService;

            // Requests are handled on the task pool, and Task.Factory.StartNew moves
            // DoRefreshItems onto another thread so the subscriber returns at once and can look at
            // the next request.
            _refreshItemsRequestStream.ObserveOn(_scheduleProvider.TaskPool).SubscribeOn(_scheduleProvider.TaskPool).Subscribe(_ =>
            {
                // With one refresh counted as waiting for the lock, further requests are dropped
                // here, since that refresh will pick up the latest state when it runs.
                if (Interlocked.Read(ref _refreshItemsWaitingThreads) < 1)
                {
                    Task.Factory.StartNew(DoRefreshItems);
                }
            });

            // Turns the PropertyChanged event into a stream of property names that feeds
            // _propertyChangedSubject.
            Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
	            h => this.PropertyChanged += h,
	            h => this.PropertyChanged -= h)
	            .Select(x => x.EventArgs.PropertyName)
	            .Subscribe(p => _propertyChangedSubject.OnNext(p));

            // A finished sync update can change shelf contents, so the list is rebuilt.
            _syncManager.ObserveDoingUpdateFinished().Subscribe(_ =>
            {
                RequestItemsRefresh(true);
            });

            // A successful activation returns the screen to Basic mode, and SwitchToBasicMode also
            // requests a refresh.
            _activationService.ObserveActivationResult().Subscribe(activationResult =>
            {
                _logService.Debug(Tag, "ObserveActivationResult subscription");
                if (activationResult.Success)
                {
                    SwitchToBasicMode();
                }
            });			
			
			// First load; Items stays the empty list from _items until this refresh publishes.
			RequestItemsRefresh(true);
		}

        /// <summary>
        /// Scroll hints for the view: PushViewState clears the ids and asks for the top, and
        /// PopViewState sets the ids of the book and collection chosen in the view being left so
        /// the restored list can scroll back to them.
        /// </summary>
        public long? PendingScrollToBookId { get; set; }
        public long? PendingScrollToCollectionId { get; set; }
	    public bool PendingScrollToTop { get; set; }

        /// <summary>
        /// Reads and writes take _itemsSync, but the change event is raised outside the lock, on
        /// whatever thread set the value.
        /// </summary>
        public ReadOnlyCollection<BookshelfItem> Items
        {
            get
            {
                lock (_itemsSync)
                {
                    return _items;
                }
            }
            private set
            {
                lock (_itemsSync)
                {
                    _items = value;
                }
                RaisePropertyChanged(() => Items);
            }
        }

	    /// <summary>
	    /// True while DoRefreshItems holds the refresh lock; RequestItemsRefresh drops non-forced
	    /// requests while it is set.
	    /// </summary>
	    public bool IsRefreshingItems { get; protected set; } = false;

        /// <summary>
        /// The setter raises a change only when the mode actually differs.
        /// </summary>
        public BookshelfViewMode ViewMode
		{
			get => _state.ViewMode;
		    private set
			{
			    if (_state.ViewMode == value) return;
                _state.ViewMode = value;
                RaisePropertyChanged(() => ViewMode);
            }
		}

		public BookshelfItemTypeFilter ItemTypeFilter
		{
			get => _state.ItemTypeFilter;
		    private set
			{
			    if (_state.ItemTypeFilter == value) return;
                _state.ItemTypeFilter = value;
                RaisePropertyChanged(() => ItemTypeFilter);
			}
		}

		/// <summary>
		/// Raises no change for itself; it copies the name into CurrentCollectionName, whose setter
		/// raises that property's change, and a null value clears the name.
		/// </summary>
		public CollectionBookshelfItem SelectedCollection
		{
			get => _state.SelectedCollection;
		    private set
			{
			    if (_state.SelectedCollection == value) return;
                _state.SelectedCollection = value;
                CurrentCollectionName = value?.Name;
                _logService.LogEvent(Tag, $"SelectedCollection new value={value}");
			}
		}

		public BookBookshelfItem SelectedBook
		{
			get => _state.SelectedBook;
		    private set
		    {
		        if (_state.SelectedBook == value) return;
                _state.SelectedBook = value;
                RaisePropertyChanged(() => SelectedBook);
		        _logService.LogEvent(Tag, $"SelectedBook new value={value}");
		    }
		}

		/// <summary>
		/// Ids of books whose membership the user changed in the current picking view;
		/// DoRefreshItems keeps these books listed even after they join the collection.
		/// </summary>
		protected HashSet<long> ToggledIds
		{
			get => _state.ToggledIds;
		    set
		    {
                _state.ToggledIds = value;
                RaisePropertyChanged(() => ToggledIds);
            }
		}

		/// <summary>
		/// Editable name text bound to the view; UpdateCurrentCollectionName checks it and saves
		/// it.
		/// </summary>
		public string CurrentCollectionName
		{
			get
			{
				return _currentCollectionName;
			}
			set
			{
				_currentCollectionName = value;
				RaisePropertyChanged(() => CurrentCollectionName);
			}
		}

		/// <summary>
		/// Saves a copy of the current view so PopViewState can return to it; callers change mode
		/// or selection after this call, so the copy holds the view being left.
		/// </summary>
		private void PushViewState()
		{
		    _logService.LogEvent(Tag, "PushViewState started");
			lock (_statesLock)
			{
			    // The saved copy holds the same ToggledIds set object; the assignment below gives
			    // the live view a new empty set, so toggles made in the next view leave the saved
			    // set unchanged.
			    State newState = new State
			    {
			        ItemTypeFilter = ItemTypeFilter,
			        SelectedBook = SelectedBook,
			        SelectedCollection = SelectedCollection,
			        ViewMode = ViewMode,
			        ToggledIds = ToggledIds
			    };

                _logService.LogEvent(Tag, $"PushViewState state ItemTypeFilter={ItemTypeFilter} SelectedBook={SelectedBook} SelectedCollection={SelectedCollection} ViewMode={ViewMode} ToggledIds={ToggledIds}");

				_states.Push(newState);
				ToggledIds = new HashSet<long>();

			    PendingScrollToBookId = null;
			    PendingScrollToCollectionId = null;
			    // A newly entered view starts at the top instead of at a remembered item.
			    PendingScrollToTop = true;
			}
		}

		/// <summary>
		/// Goes back to the previous view; with an empty stack it returns without changing
		/// anything.
		/// </summary>
		public void PopViewState()
		{			
			_logService.LogEvent(Tag, "PopViewState started");
            lock (_statesLock)
			{
			    if (_states.Count <= 0) return;
                PendingScrollToBookId = SelectedBook?.Id;
                PendingScrollToCollectionId = SelectedCollection?.Id;
                PendingScrollToTop = false;
                // Replacing _state restores mode, filter, selections and toggled ids together, and
                // the forced refresh below rebuilds the list for them.
                _state = _states.Pop();
                RequestItemsRefresh(true);
            }
		}

	    public bool ScrollAfterDownload { get; set; }

		public bool IsInEditMode => ViewMode == BookshelfViewMode.Edit;
		public bool IsInPickingMode => ViewMode == BookshelfViewMode.Picking;

		public bool HasSelectedCollection => SelectedCollection != null;
		public bool HasSelectedBook => SelectedBook != null;

		/// <summary>
		/// Only custom collections other than the trash can be renamed, and only in Edit mode.
		/// </summary>
		public bool CanEditCurrentCollectionName => IsInEditMode
			&& HasSelectedCollection
			&& SelectedCollection.IsCustom
			&& SelectedCollection.ItemType != BookshelfItemType.TrashCollection;

		/// <summary>
		/// A non-forced request is ignored while a refresh is running; every call in this class
		/// passes true or relies on the default, so all of them go through.
		/// </summary>
		public void RequestItemsRefresh(bool force = true)
		{
			_logService.LogEvent(Tag, $"RequestItemRefresh force={force} IsRefreshingItems={IsRefreshingItems}");
			if (!force && IsRefreshingItems)
			{
				return;
			}
            _refreshItemsRequestStream.OnNext(Unit.Default);
		}

		/// <summary>
		/// Builds the list for the current mode and filter and publishes it as Items; runs on a
		/// task-pool thread started by the constructor's subscriber.
		/// </summary>
		private void DoRefreshItems()
		{
			_logService.LogEvent(Tag, $"DoRefreshItems ViewMode={ViewMode} ItemTypeFilter={ItemTypeFilter} SelectedCollection={SelectedCollection} SelectedBook={SelectedBook}");

            Interlocked.Increment(ref _refreshItemsWaitingThreads);
            _logService.LogEvent(Tag, $"RefreshItems WaitingThreads={Interlocked.Read(ref _refreshItemsWaitingThreads)} ViewMode={ViewMode} ItemTypeFilter={ItemTypeFilter} SelectedCollection={SelectedCollection} SelectedBook={SelectedBook}");

            Stopwatch stopwatch = Stopwatch.StartNew();

            // Cancelling the previous source makes an older refresh, whether waiting for the lock
            // or still querying, return at one of its two checks, so only the newest result is
            // published.
            _refreshItemCancellationTokenSrc?.Cancel();
            CancellationTokenSource cancellationTokenSrc = _refreshItemCancellationTokenSrc = new CancellationTokenSource();

            lock (_refreshItemsLock)
            {
                Interlocked.Decrement(ref _refreshItemsWaitingThreads);
                try
                {

                    // Set before the early-return check so the finally block below always has a
                    // matching reset.
                    IsRefreshingItems = true;
                    if (cancellationTokenSrc.IsCancellationRequested)
                    {
                        return;
                    }


                    List<BookshelfItem> shelfItems = new List<BookshelfItem>();
                    // Picking mode has two lists: for a selected book, an "add collection" tile
                    // and that book's custom collections; for a selected collection, books that
                    // can be added to it.
                    switch (ViewMode)
                    {
                        case BookshelfViewMode.Picking:
                            if (SelectedBook != null)
                            {
                                shelfItems.Add(new AddCollectionBookshelfItem());
                                shelfItems.AddRange(_bookShelfService.GetCustomCollectionBookshelfItems(SelectedBook));
                            }
                            else if (SelectedCollection != null)
                            {
                                IEnumerable<BookBookshelfItem> existingBooks = _bookShelfService.GetBookshelfItems(SelectedCollection.Id.Value);
                                List<long> existingBookIds = existingBooks.Select(bsi => bsi.Id).ToList();

                                _logService.LogEvent(Tag,
                                    $"RefreshList existingBookIds=[{string.Join(",", existingBookIds)}] toggledIds=[{string.Join(",", ToggledIds)}]");

                                // Example: collection holds books 1 and 2, the shelf has 1, 2 and
                                // 3, and ToggledIds is {2}; book 1 is dropped, book 2 stays with
                                // IsSelected true, and book 3 stays with IsSelected false.
                                shelfItems.AddRange(
                                    _bookShelfService.GetBookshelfItems(null)
                                        .Select(bsi =>
                                        {
                                            bsi.IsSelected = existingBookIds.Contains(bsi.Id);
                                            return bsi;
                                        })
                                        .Where(bsi => !existingBookIds.Contains(bsi.Id) || ToggledIds.Contains(bsi.Id)));
                            }
                            break;
                        default:
                            switch (ItemTypeFilter)
                            {
                                // With a selected collection that still exists its contents are
                                // shown; otherwise, including when no collection is selected, the
                                // overview of collections is shown.
                                case BookshelfItemTypeFilter.Collections:
                                    bool collectionExists = false;
                                    if (SelectedCollection?.Id != null)
                                    {
                                        collectionExists = _bookShelfService.CollectionExists(SelectedCollection.Id.Value);
                                        if (!collectionExists)
                                        {
                                            _logService.LogEvent(Tag,
                                                $"DoRefreshItems collection with id={SelectedCollection.Id} doesn't exist");
                                            // A selected collection deleted elsewhere is cleared,
                                            // so this refresh and later ones fall back to the
                                            // collections overview.
                                            SelectedCollection = null;
                                        }
                                    }

                                    if (collectionExists)
                                    {
                                        // The trash shows trashed items; any other collection
                                        // shows its books, led by an "add book" tile in Edit mode.
                                        if (SelectedCollection is TrashCollectionBookshelfItem)
                                        {
                                            shelfItems.AddRange(_bookShelfService.GetTrashBookshelfItems());
                                        }
                                        else
                                        {
                                            if (ViewMode == BookshelfViewMode.Edit)
                                            {
                                                shelfItems.Add(new AddBookBookshelfItem());
                                            }

                                            shelfItems.AddRange(
                                                _bookShelfService.GetBookshelfItems(SelectedCollection.Id.Value));
                                        }
                                    }
                                    else
                                    {
                                        // Overview order: "add collection" tile (Edit mode only),
                                        // then the built trash tile, then the custom collections.
                                        if (ViewMode == BookshelfViewMode.Edit)
                                        {
                                            shelfItems.Add(new AddCollectionBookshelfItem());
                                        }

                                        List<BookshelfItem> bookshelfItems =
                                            _bookShelfService.GetTrashBookshelfItems().ToList();
                                        // The trash tile counts every trashed item and borrows the
                                        // covers of the first trashed book, in service order, that
                                        // has a CoverUrl; e.g. three items where only the second
                                        // has a cover give count 3 and the second's covers.
                                        BookBookshelfItem lastDownloadedBook =
                                            bookshelfItems.OfType<BookBookshelfItem>()
                                                .FirstOrDefault(item => !string.IsNullOrEmpty(item.CoverUrl));
                                        TrashCollectionBookshelfItem trashItem =
                                            new TrashCollectionBookshelfItem(bookshelfItems.Count)
                                            {
                                                CoverUrl = lastDownloadedBook?.CoverUrl,
                                                RemoteCoverUrl = lastDownloadedBook?.RemoteCoverUrl
                                            };
                                        shelfItems.Add(trashItem);
                                        shelfItems.AddRange(
                                            _bookShelfService.GetCustomCollectionBookshelfItems());
                                    }
                                    break;
                                default:
                                    // Any other filter lists books from GetBookshelfItems with no
                                    // argument.
                                    shelfItems.AddRange(_bookShelfService.GetBookshelfItems());
                                    break;
                            }
                            break;
                    }

                    // A newer refresh began while this one was querying, so this list is discarded
                    // rather than overwriting the newer one.
                    if (cancellationTokenSrc.IsCancellationRequested)
                    {
                        return;
                    }

                    // The setter takes _itemsSync and raises the Items change on this worker
                    // thread.
                    Items = new ReadOnlyCollection<BookshelfItem>(shelfItems);

                }
                finally
                {
                    // Cleared even on the early returns above.
                    IsRefreshingItems = false;
                }
            }

            // The elapsed time also counts the wait for _refreshItemsLock.
            _logService.LogEvent(Tag, $"DoRefreshItems finished in {stopwatch.ElapsedMilliseconds} ms");
		}

		/// <summary>
		/// Does nothing while a sync is in progress; otherwise a book in the trash gets the restore
		/// dialog, other books the remove dialog, and collections the remove-collection dialog.
		/// </summary>
		public void ShowRemoveDialog(BookshelfItem item)
		{
			_logService.LogEvent(Tag, "ShowRemoveDialog");
		    if (_syncManager.InProgress)
		    {
		        return;
		    }
			BookBookshelfItem bookShelfItem = item as BookBookshelfItem;
			CollectionBookshelfItem collectionShelfItem = item as CollectionBookshelfItem;
			if (SelectedCollection is TrashCollectionBookshelfItem && bookShelfItem != null)
			{
				ShowRemoveFromTrashDialog(bookShelfItem);
			}
			else if (item is BookBookshelfItem)
			{
			    // bookShelfItem is typed BookBookshelfItem, so this calls the private overload
			    // below, not this method again.
			    ShowRemoveDialog(bookShelfItem);
			}
			else if (item is CollectionBookshelfItem)
			{
				ShowRemoveCollectionDialog(collectionShelfItem);
			}
		}

		private void ShowRemoveCollectionDialog(CollectionBookshelfItem collectionShelfItem)
		{
			List<ButtonOptionItem> options = new List<ButtonOptionItem>()
			{
                new ButtonOptionItem(StringResources.BookshelvesRemoveCollection, StringResources.BookshelvesRemoveCollectionDescription)
			};

            // The single option has index 0; choosing it deletes the collection and refreshes the
            // list.
            _dialogService.ShowButtonsDescriptionsDialog(options, StringResources.Cancel, null).Subscribe(result =>
            {
                if (result.Cancelled) return;

                switch (result.SelectedIndex)
                {
                    case 0:
                        _bookShelfService.RemoveCollection(collectionShelfItem.Id.Value);
                        RequestItemsRefresh();
                        break;
                }
            });
		}

		/// <summary>
		/// Offers to restore a trashed book, or restores it directly once the user has chosen not
		/// to be asked again.
		/// </summary>
		private void ShowRemoveFromTrashDialog(BookBookshelfItem bookShelfItem)
		{
            List<ButtonOptionItem> options = new List<ButtonOptionItem>
			{
                new ButtonOptionItem(StringResources.BookshelvesRestoreToBookshelf, StringResources.BookshelvesRestoreToBookshelfDescription)
			};

		    if (_configWrapper.GuiSettings.RestoreFromTrashWithoutPrompt)
		    {
		        RestoreFromTrash(bookShelfItem);
		        return;
		    }

            _dialogService.ShowButtonsDescriptionsDialog(options, StringResources.Cancel, StringResources.BookshelvesDoNotShowMeThisDialogAgain).Subscribe(result =>
			{
			    if (result.Cancelled) return;

			    // The "don't ask again" choice is kept only when the dialog was not cancelled,
			    // because a cancel returns before this line.
			    if (result.IsCheckBoxChecked && !_configWrapper.GuiSettings.RestoreFromTrashWithoutPrompt)
			    {
			        _configWrapper.GuiSettings.RestoreFromTrashWithoutPrompt = true;
			    }
			                           
			    switch (result.SelectedIndex)
			    {
                    case 0:
			            RestoreFromTrash(bookShelfItem);
					    break;
			    }
			});
		}

		private void RestoreFromTrash(BookBookshelfItem bookShelfItem)
		{
		    _bookShelfService.RestoreFromTrash(bookShelfItem.Id);
		    RequestItemsRefresh();
		}

	    /// <summary>
	    /// Builds the remove options for a book; their order sets the indexes that the callbacks
	    /// compare against.
	    /// </summary>
	    private void ShowRemoveDialog(BookBookshelfItem bookShelfItem)
		{
			List<ButtonOptionItem> options = new List<ButtonOptionItem>();
            bool inCustomCollection = HasSelectedCollection && SelectedCollection.IsCustom;

            if (inCustomCollection)
			{
				options.Add(new ButtonOptionItem(StringResources.BookshelvesRemoveFromCollection, StringResources.BookshelvesRemoveFromCollectionDescription));
			}
			// Index of the first option added after "remove from collection": 1 inside a custom
			// collection, 0 elsewhere.
			int shift = options.Count;
		    // Local files and samples get one removal option, which moves them to the trash, and
		    // skip the data and trash options below.
		    if (bookShelfItem.IsLocal || bookShelfItem.IsSample)
		    {
                options.Add(new ButtonOptionItem(
                    StringResources.BookshelvesRemoveFromBookshelf,
                    bookShelfItem.IsLocal
                        ? StringResources.BookshelvesRemoveLocalFileFromBookshelfDescription
                        : StringResources.BookshelvesRemoveSampleFromBookshelfDescription));
            
                _dialogService.ShowButtonsDescriptionsDialog(options, StringResources.Cancel, null).Subscribe(async result =>
		        {
		            if (result.Cancelled) return;

                    if (inCustomCollection && result.SelectedIndex == 0)
		            {
                        _bookShelfService.RemoveFromCollection(SelectedCollection.Id.Value, bookShelfItem.Id);
                        RequestItemsRefresh();
		            }
                    else if (result.SelectedIndex == shift)
                    {
                        await RemoveFromShelf(bookShelfItem.Id, true);
		            }
		        });
		        return;
		    }
		    bool hasContent = bookShelfItem.HasDownloadedContent;
		    if (hasContent)
		    {
		        options.Add(new ButtonOptionItem(StringResources.BookshelvesRemoveData,
		            StringResources.BookshelvesRemoveDataDescription));
		    }
            options.Add(new ButtonOptionItem(StringResources.BookshelvesRemoveToTrash, StringResources.BookshelvesRemoveToTrashDescription));

            _dialogService.ShowButtonsDescriptionsDialog(options, StringResources.Cancel, null).Subscribe(async result =>
			{
			    if (result.Cancelled) return;
			    // Options absent from the list get -1. Example: custom collection with downloaded
			    // content gives indexes 0, 1, 2; no custom collection but with content gives -1,
			    // 0, 1; neither gives -1, -1, 0.
			    int removeFromCollectionIndex = inCustomCollection ? 0 : -1;
			    int removeContentIndex = hasContent ? removeFromCollectionIndex + 1 : -1;
			    int removeToTrashIndex = hasContent ? removeContentIndex + 1 : removeFromCollectionIndex + 1;
                if (result.SelectedIndex == removeFromCollectionIndex)
                {
                    _bookShelfService.RemoveFromCollection(SelectedCollection.Id.Value, bookShelfItem.Id);
                    RequestItemsRefresh();
                }
                else if (result.SelectedIndex == removeContentIndex)
				{
                    // false keeps the book on the shelf and removes only its content; the trash
                    // option passes true.
                    await RemoveFromShelf(bookShelfItem.Id, false);
				}
                else if (result.SelectedIndex == removeToTrashIndex)
                {
                    await RemoveFromShelf(bookShelfItem.Id, true);
                }
            });
		}

		/// <summary>
		/// Asks for a new collection name, reopening itself with the rejected text until a valid
		/// unique name is given or the dialog is dismissed.
		/// </summary>
		private void ShowNewCollectionDialog(string prefillInput = null)
		{
            _logService.LogEvent(Tag, $"ShowNewCollectionDialog prefillInput={prefillInput}");
            _dialogService.ShowInputDialog(StringResources.BookshelvesCreateNewCollectionTitle,
				StringResources.BookshelvesEnterCollectionName,
				StringResources.BookshelvesNewCollectionNameHint,
                prefillInput,
				StringResources.Ok,
				StringResources.BookshelvesDismissDialog,
                CollectionNameValidator).Subscribe(dialogResult =>
				{
                    if (!dialogResult.HasResult) return;

					string error = null;

                    if (dialogResult.Result.Length > MaxCollectionNameLength)
                    {
                        error = string.Format(StringResources.BookshelvesCollectionNameLimitReached, MaxCollectionNameLength);
                    }

					// When both checks fail, this message replaces the length message, so only one
					// toast is shown.
					if (_bookShelfService.BookshelfWithNameExists(dialogResult.Result))
					{
						error = StringResources.BookshelvesCollectionWithSuchNameAlreadyExists;
					}

					if (!string.IsNullOrEmpty(error))
					{
						_dialogService.ShowToast(error, 2000);
                        // The dialog reopens 300 ms later on the UI scheduler with the rejected
                        // text prefilled.
                        Observable.Timer(TimeSpan.FromMilliseconds(300)).ObserveOn(_scheduleProvider.UiScheduler).Subscribe(_ =>
						{
                            ShowNewCollectionDialog(dialogResult.Result);
						});
						return;
					}

					long bookShelfId = _bookShelfService.CreateCollection(dialogResult.Result);
					_dialogService.ShowToast(StringResources.BookshelvesCollectionCreated, 2000);

					// Runs off the callback thread; RequestItemsRefresh only queues work, so the
					// lookup reads whatever Items has published so far, and the view moves into
					// the new collection only when Items already holds it.
					Task.Factory.StartNew(() =>
					{
						RequestItemsRefresh(true);
					    CollectionBookshelfItem newItem;
                        lock (_itemsSync)
					    {
					        newItem = Items.OfType<CollectionBookshelfItem>().FirstOrDefault(item => item.Id.HasValue && item.Id.Value == bookShelfId);
					    }
                        if (newItem != null)
                        {
                            // The view is pushed before the selection changes, so Back returns to
                            // the collection overview.
                            PushViewState();
                            SelectedCollection = newItem;
                        }

					    RequestItemsRefresh();
					});
				});
		}

		/// <summary>
		/// Opens picking mode for a book (choose its collections) or a collection (choose its
		/// books); other item kinds are ignored.
		/// </summary>
		public void EnterPickingMode(BookshelfItem item)
		{
			_logService.LogEvent(Tag, $"EnterPickingMode");
			if (item is BookBookshelfItem)
			{
                // Items is emptied first so the old list is not shown while the picking list
                // loads, and the view is pushed before mode and selection change so PopViewState
                // returns to the view being left.
                Items = new ReadOnlyCollection<BookshelfItem>(Enumerable.Empty<BookshelfItem>().ToList());
				PushViewState();
				SelectedBook = (BookBookshelfItem)item;
				ViewMode = BookshelfViewMode.Picking;
				RequestItemsRefresh(true);
			}
			else if (item is CollectionBookshelfItem)
			{
                Items = new ReadOnlyCollection<BookshelfItem>(Enumerable.Empty<BookshelfItem>().ToList());
				PushViewState();
				SelectedCollection = (CollectionBookshelfItem)item;
				ViewMode = BookshelfViewMode.Picking;
				RequestItemsRefresh();
			}
		}
		
		public void TogglePickingSelection(BookshelfItem item)
		{
			_logService.LogEvent(Tag, $"TogglePickingSelection type={item.ItemType} isSelected={item.IsSelected}");
			if (item is BookBookshelfItem)
			{
				TogglePickickingBookItem(item);
			}
			else if (item is CollectionBookshelfItem)
			{
				TogglePickingCollection(item);
			}
		}

		/// <summary>
		/// Adds the selected book to the tapped collection or removes it; needs both a selected
		/// book and a collection id.
		/// </summary>
		private void TogglePickingCollection(BookshelfItem item)
		{

			if (!HasSelectedBook)
			{
				_logService.LogEvent(Tag, $"TogglePickingSelection ViewModel.HasSelectedBook = false");
				return;
			}

			CollectionBookshelfItem collectionShelfItem = item as CollectionBookshelfItem;
            if (collectionShelfItem?.Id == null)
			{
            	_logService.LogEvent(Tag, $"TogglePickingSelection collectionShelfItem {collectionShelfItem?.Id}");
            	return;
			}

			AddOrRemoveBookFromCollection(collectionShelfItem.Id.Value, SelectedBook.Id);
		}

		/// <summary>
		/// Adds the tapped book to the selected collection or removes it; needs a selected
		/// collection with an id.
		/// </summary>
		private void TogglePickickingBookItem(BookshelfItem bookshelfItem)
		{
			if (!HasSelectedCollection || !SelectedCollection.Id.HasValue)
			{
				_logService.LogEvent(Tag, $"TogglePickingSelection ViewModel.HasSelectedBookshelf = false");
				return;
			}
			AddOrRemoveBookFromCollection(SelectedCollection.Id.Value, ((BookBookshelfItem)bookshelfItem).Id);
		}

		private void AddOrRemoveBookFromCollection(long collectionId, long versionId)
		{
			// Only a change the service reports as successful is recorded in ToggledIds and
			// followed by a refresh.
			if (!_bookShelfService.AddOrRemoveBookFromCollection(collectionId, versionId)) return;
			ToggledIds.Add(versionId);
			RequestItemsRefresh();
		}

		/// <summary>
		/// Returns true when the name is unchanged or saved, and false, usually after a toast, when
		/// renaming is not allowed or the name is empty, too long or already used by another
		/// collection.
		/// </summary>
		public bool UpdateCurrentCollectionName()
		{
			string collectionNewName = CurrentCollectionName;
			_logService.LogEvent(Tag, $"UpdateCurrentCollectionName newName={collectionNewName}");
			if (!CanEditCurrentCollectionName)
			{
				return false;
			}
			if (collectionNewName == SelectedCollection.Name)
			{
				return true;
			}

			if (string.IsNullOrEmpty(collectionNewName))
			{
				_dialogService.ShowToast(StringResources.BookshelvesEnterCollectionName, 2000);
				return false;
			}

			if (collectionNewName.Length > MaxCollectionNameLength)
			{
				_dialogService.ShowToast(string.Format(StringResources.BookshelvesCollectionNameLimitReached, MaxCollectionNameLength), 2000);
				return false;
			}

			// The selected collection's own id is passed so that its current name does not count
			// as a duplicate.
			if (_bookShelfService.BookshelfWithNameExists(collectionNewName, SelectedCollection.Id))
			{
			    _dialogService.ShowToast(StringResources.BookshelvesCollectionWithSuchNameAlreadyExists, 2000);
				return false;
			}

			// The shown item is renamed in memory first and then the name is saved; no list
			// refresh is requested.
			SelectedCollection.Name = collectionNewName;
			_bookShelfService.UpdateBookshelfName(SelectedCollection.Id.Value, collectionNewName);

			return true;
		}

		/// <summary>
		/// Routes a tap: the "add collection" tile works in every mode, picking mode toggles
		/// membership, and in Edit mode taps on anything other than collection, add-collection and
		/// add-book tiles are ignored.
		/// </summary>
		public void TouchCover(BookshelfItem item)
		{
			if (item is AddCollectionBookshelfItem)
			{
				ShowNewCollectionDialog();
				return;
			}
			if (IsInPickingMode)
			{
				TogglePickingSelection(item);
			    return;
			}

            if (IsInEditMode && (!(item is CollectionBookshelfItem) && !(item is AddCollectionBookshelfItem) && !(item is AddBookBookshelfItem)))
			{
			    return;
			}

			if(item is BookBookshelfItem)
			{
                OnTouchBookShelfItem((BookBookshelfItem)item);
                return;
            }
		    // Checked before the general collection case; either way the view is pushed and the
		    // trash or collection becomes the selection.
		    if (item is TrashCollectionBookshelfItem)
		    {
                PushViewState();
		        SelectedCollection = item as TrashCollectionBookshelfItem;
                RequestItemsRefresh();
                return;
                
            }
            if (item is CollectionBookshelfItem)
		    {
                PushViewState();
		        SelectedCollection = item as CollectionBookshelfItem;
		        RequestItemsRefresh();
		        return;
		    }
		    // The add-book tile pushes the view and switches to picking mode with the current
		    // collection still selected.
		    if (item is AddBookBookshelfItem)
		    {
                PushViewState();
		        ViewMode = BookshelfViewMode.Picking;
		        SelectedBook = item as BookBookshelfItem;
		        RequestItemsRefresh();
            }
        }

        /// <summary>
        /// Checks one character at a time: letters, digits, whitespace, '-' and '_' pass; for
        /// example '#' returns a message built from the character.
        /// </summary>
        public Func<char, ValidatorResult> CollectionNameValidator => (c) => 
        {
            if (char.IsLetterOrDigit(c) || char.IsWhiteSpace(c) || c == '-' || c == '_')
            {
                return ValidatorResult.ValidResult;
            }
            else
            {
                return new ValidatorResult(string.Format(StringResources.ShelfNameValidationMessage, c));
            }
        };

        /// <summary>
        /// Books inside the trash cannot be opened; a book whose cover is still queued for download
        /// only shows a sync-in-progress toast.
        /// </summary>
        private void OnTouchBookShelfItem(BookBookshelfItem shelfItem)
		{
            if (SelectedCollection is TrashCollectionBookshelfItem)
		    {
                return;
		    }

			var coverFileDownloadService = IoCContainer.Instance.Resolve<ICoverFileDownloadService>();

			if (shelfItem.HasRemoteCoverUrl && coverFileDownloadService.HasUrlInQueue(shelfItem.RemoteCoverUrl))
			{
				_dialogService.ShowToast(StringResources.LibrarySyncInProgress, 2000);
				return;
			}

		    // Set before navigation so the view can scroll to the book if it ends up being
		    // downloaded.
		    ScrollAfterDownload = true;

            // When the book cannot be opened, the code falls back to another format or to a
            // download.
            if (!_publicationNavigationService.NavigateToView(shelfItem.Id))
		    {
                _logService.Warning(Tag, "TouchCover cannot open book");
		        TryOpenDifferentFormatOrDownload(shelfItem);
		    }
		}

	    /// <summary>
	    /// Handles only an offline synchrobook that has an audiobook version: if the audio can be
	    /// opened the user is asked whether to open it, and any other answer leads to a download.
	    /// </summary>
	    private void TryOpenDifferentFormatOrDownload(BookBookshelfItem shelfItem)
	    {
            if (shelfItem.IsSynchrobook && shelfItem.AudiobookVersionId.HasValue && !IoCContainer.Instance.Resolve<INetworkStateService>().IsNetworkAvailable)
            {
                if (!_publicationNavigationService.CanOpen(shelfItem.AudiobookVersionId.Value))
                {
                    DownloadBook(shelfItem);
                }
                else
                {
                    IoCContainer.Instance.Resolve<IDialogService>().ShowMessageDialog(StringResources.ShelfItem_EbookNotDownloaded_AudioAvailable,
                        StringResources.Yes, StringResources.No).SubscribeOn(_scheduleProvider.UiScheduler).ObserveOn(_scheduleProvider.UiScheduler).Subscribe(res =>
                        {
                            if (res == DialogResult.Positive)
                            {
                                if (!_publicationNavigationService.NavigateToView(shelfItem.AudiobookVersionId.Value))
                                {
                                    DownloadBook(shelfItem);
                                }
                            }
                            else
                            {
                                DownloadBook(shelfItem);
                            }
                        });
                }
            }
            else
            {
                DownloadBook(shelfItem);
            }
	    }

		/// <summary>
		/// Always returns to Basic mode first, even when a running sync blocks the download and
		/// only a toast is shown.
		/// </summary>
		private void DownloadBook(BookBookshelfItem item)
		{
            ViewMode = BookshelfViewMode.Basic;
			if (!_syncManager.InProgress)
			{
				_logService.LogEvent(Tag, "DownloadBook started book download");
			    // The flag is set on the shown item before the request, and the refresh below
			    // redraws the list.
			    item.DownloadInProgress = true;
                _bookDownloadService.RequestBookDownload(item.Id);
                RequestItemsRefresh();
			}
			else
			{
				_dialogService.ShowToast(StringResources.LibrarySyncInProgress, 2000);
			}
		}

		/// <summary>
		/// Shows a progress dialog while the service call runs on the thread pool, hides it after
		/// the call, then shows the returned error message as a toast if there is one.
		/// </summary>
		public async Task RemoveFromShelf(long versionInfoId, bool moveToTrash)
		{
            _dialogService.ShowProgressDialog(StringResources.RemoveFromShelfProgressTitle, StringResources.RemoveFromShelfProgressContent);
            RemoveResult result = null;
            await Task.Run(async () =>
		    {
                result = await _bookShelfService.RemoveFromShelf(versionInfoId, moveToTrash, true);
                // The refresh is requested on the pool thread before the progress dialog is
                // hidden.
                RequestItemsRefresh();
            });
            _dialogService.HideProgressDialog();
            if (!string.IsNullOrEmpty(result.ErrorMessage))
            {
                _dialogService.ShowToast(result.ErrorMessage, 2000);
            }
		}

		/// <summary>
		/// Marks the item as read; the rating dialog opens only when the service returns false and
		/// the item is not a local file.
		/// </summary>
		public void MarkAsRead(long itemId, string imageUrl, bool isLocal)
		{
		    bool snCompleted = _bookRatingService.MarkItemAsRead(itemId);
            _logService.Debug(Tag, $"item with id {itemId} marked as read");

		    if (!snCompleted && !isLocal)
		    {
		        ShowUserRatingDialog(itemId, imageUrl);
		    }

		    RequestItemsRefresh();
		}

	    /// <summary>
	    /// The rating is saved only when the dialog is not cancelled, and the list is then
	    /// refreshed.
	    /// </summary>
	    public void ShowUserRatingDialog(long itemId, string imageUrl, int previousUserRating = 0)
	    {
	       _dialogService.ShowUserRatingDialog(imageUrl, previousUserRating).ObserveOn(_scheduleProvider.UiScheduler).Subscribe(result =>
	        {
	            if (result.Cancelled) return;
	            _bookRatingService.SetUserRating(itemId, result.UserRating);
                RequestItemsRefresh();
            });

            // Recorded right after subscribing, without waiting for an answer, so a cancelled
            // dialog still counts as shown.
            _bookRatingService.SetUserRatingDialogWasShown(itemId);
        }

	    /// <summary>
	    /// Starts as an empty list, so Items has a value before the first refresh publishes.
	    /// </summary>
	    private ReadOnlyCollection<BookshelfItem> _items = new ReadOnlyCollection<BookshelfItem>(Enumerable.Empty<BookshelfItem>().ToList());

        public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Gets the name from the lambda, e.g. () =&gt; Items gives "Items", and raises the event
		/// on the calling thread, which is a worker thread when called from DoRefreshItems.
		/// </summary>
		protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
		{
			string propertyName = propertyExpression.GetPropertyName();
			_logService.LogEvent(Tag, $"RaisePropertyChanged propertyName={propertyName}");
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

        public IObservable<string> PropertyChangedStream => _propertyChangedSubject.AsObservable();

        /// <summary>
        /// Edit mode adds the "add" tiles to the list, so a refresh follows the mode change.
        /// </summary>
        public void SwitchToEditMode()
		{
			_logService.Debug(Tag, "SwitchToEditMode");
			ViewMode = BookshelfViewMode.Edit;
		    RequestItemsRefresh();
        }

		public void SwitchToBasicMode()
		{
			_logService.Debug(Tag, "SwitchToBasicMode");
			ViewMode = BookshelfViewMode.Basic;
		    RequestItemsRefresh();
		}

		/// <summary>
		/// Changing the filter scrolls the new list to the top.
		/// </summary>
		public void ShowBooks()
		{
			ItemTypeFilter = BookshelfItemTypeFilter.Books;
		    PendingScrollToTop = true;
			RequestItemsRefresh();
		}

		public void ShowCollections()
		{
			ItemTypeFilter = BookshelfItemTypeFilter.Collections;
		    PendingScrollToTop = true;
			RequestItemsRefresh();
		}

		/// <summary>
		/// One view on the shelf: the live one in _state and saved ones in _states.
		/// </summary>
		private class State
		{
			public BookshelfViewMode ViewMode { get; set; }
			public BookshelfItemTypeFilter ItemTypeFilter { get; set; }
			public CollectionBookshelfItem SelectedCollection { get; set; }
			public BookBookshelfItem SelectedBook { get; set; }
			public HashSet<long> ToggledIds { get; set; }
		}
	}
}
