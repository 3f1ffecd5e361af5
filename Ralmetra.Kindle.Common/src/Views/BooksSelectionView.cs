/*
 * Shows a fixed-size window where the user picks books, narrows the list by device-status flags
 * and by text search, and confirms with a synchronize button that publishes two lists of book ids.
 * Show builds the widget tree once and wires every handler. Grid clicks, search text, popup check
 * boxes and chip presses then change _filterDeviceBookStatus, _searchText or a book's IsSelected,
 * and flow into UpdateFilter and Search or into UpdateBooksLeft. _allBooks always holds the full
 * list, while _books holds the subset currently shown, and grid click indices refer to _books.
 * Popups are shown by laying a full-window background canvas over the content and moving the
 * filter and info buttons onto it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Ralmetra.Kindle.Common.Extensions;
using Ralmetra.Kindle.Common.Models;
using Ralmetra.Kindle.Common.Widgets;
using Ralmetra.Kindle.Resources;
using Xwt;
using Xwt.Drawing;

namespace Ralmetra.Kindle.Common.Views
{
    public class BooksSelectionView : ViewBase
    {
        private const int WindowWidth = 844;
        private const int WindowHeight = 600;
        private const int WindowSideMargin = 40;
        private const int TextTopMargin = 24;
        private const int SearchEntryRightMargin = 282;
        private const int StatusContainerHeight = 96;
        private const int EmptyViewTopMargin = 67;
        private const int GridViewWidth = 764;
        private const int GridViewHeight = 274;
        /// <summary>
        /// These Y coordinates differ between Mac and other platforms. They place the filter
        /// button, the info button and their popups on the _content canvas, which uses absolute
        /// positions.
        /// </summary>
        private static readonly int PopupYPosition = IsMac ? 177 : 157;
        private static readonly int FilterButtonYPosition = IsMac ? 141 : 121;
        private static readonly int InfoButtonYPosition = IsMac ? 142 : 122;
        private static readonly int InfoPopupYPosition = IsMac ? 176 : 156;
        private const int PopupHeight = 161;
        private const int PopupWidth = 230;
        private const int FilterSeparatorWidth = 208;
        private const int FilterSeparatorHeight = 1;
        private const int SeparatorHorizontalMargin = 10;
        private const int SeparatorVerticalMargin = 5;
        /// <summary>
        /// X coordinates on the same canvas. The search entry's right margin ends it at 844 - 282 =
        /// 562, which is left of the filter button at 584.
        /// </summary>
        private const int FilterXPosition = 584;
        private const int SeparatorInfoXPosition = 585;
        private const int InfoButtonXPosition = 774;
        private const int FilterSeparatorXPosition = 585;
        private const int ChipsTopMargin = 10;
        private const int ChipsBottomMargin = 10;
        private const int ChipsHeight = 20;
        private const string EmptySearchResultImageName = "empty_search_result.png";

        private const string FilterImageName = "ic_filter.png";
        private const string FilterSelectedImageName = "ic_filter_selected.png";

        private const string InfoImageName = "ic_info.png";

        /// <summary>
        /// All four status flags are set by default. ShouldUseFilter treats exactly this value as
        /// "no filter", and ResetFilterIfNecessary restores it once the last flag is cleared.
        /// </summary>
        private const DeviceBookStatus DefaultFilterDeviceStatus = DeviceBookStatus.New | DeviceBookStatus.RemovedFromDevice | DeviceBookStatus.LoadedOnDevice | DeviceBookStatus.InPreparing;

        /// <summary>
        /// Upper bound on selected books whose status is exactly New. It is also shown as the total
        /// in the books-left label.
        /// </summary>
        private readonly int _maxNewBooksToSelect;
        /// <summary>
        /// The same list instance passed to the constructor, and never reassigned. Each search
        /// starts from it, and selection state lives on its items, so toggles made in a filtered
        /// view persist.
        /// </summary>
        private readonly List<BookViewModel> _allBooks;
        private readonly TimeSpan _searchTextThrottle = TimeSpan.FromMilliseconds(500);
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        /// <summary>
        /// Emits (idsToSend, idsToRemove) each time the synchronize button is left-clicked.
        /// </summary>
        private readonly Subject<(IEnumerable<long>, IEnumerable<long>)> _booksSelectedSubject = new Subject<(IEnumerable<long>, IEnumerable<long>)>();
        private DeviceBookStatus _filterDeviceBookStatus = DefaultFilterDeviceStatus;
        private string _searchText = string.Empty;

        /// <summary>
        /// The list currently bound to the grid. It starts as the same instance as _allBooks and is
        /// replaced by every Search.
        /// </summary>
        private List<BookViewModel> _books;
        private Label _booksLeftLabel;
        private CustomButton _synchronizeButton;
        private BooksGridView _booksGridView;
        private SearchEntry _searchEntry;
        private Box _emptySearchResultBox;
        private FilterPopup _filterPopup;
        private Separator _filterSeparator;
        private Canvas _content;
        private Canvas _popupFiltersBackground;
        private Canvas _popupInfoBackground;
        private SelectableButton _filterSelectableButton;
        private ImageButton _infoButton;
        private FilterInfoPopup _infoPopup;
        private HBox _infoPopupSeparator;
        private HBox _filterChips;
        private Chip _newChip;
        private Chip _onInPreparingChip;
        private Chip _onDeviceChip;
        private Chip _removedChip;
        /// <summary>
        /// These flags record which popup layer is on _content. Each button handler uses them to
        /// close the other popup first, so at most one layer is shown.
        /// </summary>
        private bool _isFilterPopupVisible;
        private bool _isFilterInfoPopupVisible;

        /// <summary>
        /// Rejects a null list, but builds no widgets. The UI fields stay null until Show runs.
        /// </summary>
        public BooksSelectionView(List<BookViewModel> books, int maxNewBooksToSelect, Image fav) : base(fav)
        {
            _books = books ?? throw new ArgumentNullException(nameof(books));
            _allBooks = books;
            _maxNewBooksToSelect = maxNewBooksToSelect;
        }

        /// <summary>
        /// Exposes only the observable side, so subscribers cannot push values into the subject.
        /// </summary>
        public IObservable<(IEnumerable<long>, IEnumerable<long>)> BooksSelectedStream => _booksSelectedSubject.AsObservable();

        public void Show()
        {
            // The window is created here, so Show is meant to be called once per view instance.
            Window = CreateWindow(favIcon);
            Window.Padding = new WidgetSpacing();
            var mainContainer = CreateMainContainer();
            _booksGridView = CreateBooksGridView(_books);
            // The grid reports clicks as an index, which HandleItemClicked resolves against _books
            // rather than _allBooks.
            _booksGridView.ItemClickedStream
                .Subscribe(HandleItemClicked)
                .DisposeWith(_subscriptions);
            var titleLabel = CreateBooksSelectionLabel();
            // On Mac the title gets a fixed 45-pixel height.
            if (IsMac)
            {
                titleLabel.MinHeight = 45;
                titleLabel.HeightRequest = 45;
            }

            var descriptionLabel = CreateBooksSelectionDescriptionLabel();
            mainContainer.PackStart(titleLabel);
            mainContainer.PackStart(descriptionLabel);

            _searchEntry = CreateSearchEntry();
            // Text changes are throttled by _searchTextThrottle (500 ms). DistinctUntilChanged
            // then drops a value equal to the previous one, so retyping the same text runs no new
            // search.
            _searchEntry.TextChangedStream
                .ThrottleOnTask(_searchTextThrottle)
                .DistinctUntilChanged()
                .Subscribe(OnSearchEntryTextChanged)
                .DisposeWith(_subscriptions);
            mainContainer.PackStart(_searchEntry);

            // InitializeChips creates _filterChips, so it must run before that box is packed.
            InitializeChips();
            mainContainer.PackStart(_filterChips);

            // Hidden until a Search returns no books. Search then swaps it with the grid.
            _emptySearchResultBox = CreateEmptySearchResultView();
            _emptySearchResultBox.Visible = false;
            mainContainer.PackStart(_emptySearchResultBox);

            mainContainer.PackStart(_booksGridView);

            var statusContainer = CreateStatusContainer();
            _synchronizeButton = CreateSynchronizeButton();
            _synchronizeButton.Click += SynchronizeButtonClick;
            // Packed at the end before the label, so the button sits at the far right with the
            // books-left label to its left.
            statusContainer.PackEnd(_synchronizeButton.Content);

            _booksLeftLabel = CreateBooksLeftLabel();
            statusContainer.PackEnd(_booksLeftLabel);
            // Must follow CreateBooksLeftLabel, because it writes into _booksLeftLabel.
            UpdateBooksLeft();

            mainContainer.PackEnd(statusContainer);

            _content = CreateContent();

            // Popups and their background canvases are only prepared here. They join the content
            // only when their button is pressed.
            InitializeFiltersPopup();
            InitializeInfoPopup();
            // The main container fills the canvas at 0,0. The filter and info buttons are then
            // added over it at absolute positions.
            _content.AddChild(mainContainer, 0, 0);
            _filterSelectableButton = CreateFilterSelectableButton();
            _content.AddChild(_filterSelectableButton, FilterXPosition, FilterButtonYPosition);
            _infoButton = CreateInfoButton();
            _content.AddChild(_infoButton, InfoButtonXPosition, InfoButtonYPosition);
            Window.Content = _content;
            Window.Show();
            Report(TextResources.BooksSelectionViewText);
        }

        private SelectableButton CreateFilterSelectableButton()
        {
            return new SelectableButton(FilterImageName, FilterSelectedImageName,
                Resources.DarkGreyColor, Resources.GreenColor, OnSelectableButtonPressed, TextResources.Filters);
        }

        private static Canvas CreateContent()
        {
            return new Canvas
            {
                MinHeight = WindowHeight,
                MinWidth = WindowWidth
            };
        }

        private ImageButton CreateInfoButton()
        {
            return new ImageButton(InfoImageName, OnInfoButtonPressed);
        }

        /// <summary>
        /// The popup's four callbacks each map to one status flag through the On*CheckChanged
        /// handlers. The background canvas spans the whole window, so a press anywhere outside the
        /// popup closes it.
        /// </summary>
        private void InitializeFiltersPopup()
        {
            _filterPopup = new FilterPopup(OnNewCheckChanged, OnInPreparingCheckChanged,
                OnOnDeviceCheckChanged, OnRemovedCheckChanged)
            {
                HeightRequest = PopupHeight,
                WidthRequest = PopupWidth
            };
            _filterSeparator = new Separator
            {
                Padding = new WidgetSpacing(SeparatorHorizontalMargin, SeparatorVerticalMargin, SeparatorHorizontalMargin,
                    SeparatorVerticalMargin),
                ForegroundColor = Resources.Black10Transparent,
                BackgroundColor = Resources.WhiteColor,
                Height = FilterSeparatorHeight,
                Width = FilterSeparatorWidth
            };
            _popupFiltersBackground = new Canvas
            {
                MinHeight = WindowHeight,
                MinWidth = WindowWidth
            };
            _popupFiltersBackground.ButtonPressed += OnPopupFiltersBackgroundPressed;
        }

        /// <summary>
        /// The info popup is given HideFilterInfoPopup as its close callback, so it can dismiss
        /// itself the same way a background press does.
        /// </summary>
        private void InitializeInfoPopup()
        {
            _infoPopup = new FilterInfoPopup(HideFilterInfoPopup);
            _infoPopupSeparator = new HBox
            {
                WidthRequest = 228,
                BackgroundColor = Resources.WhiteColor,
                HeightRequest = 5
            };
            _popupInfoBackground = new Canvas
            {
                MinHeight = WindowHeight,
                MinWidth = WindowWidth
            };
            _popupInfoBackground.ButtonPressed += OnInfoPopupBackgroundPressed;
        }

        /// <summary>
        /// All chips start hidden. UpdateChips shows one chip per set flag only while a non-default
        /// filter is active.
        /// </summary>
        private void InitializeChips()
        {
            _filterChips = new HBox
            {
                Margin = new WidgetSpacing(WindowSideMargin, ChipsTopMargin, WindowSideMargin, ChipsBottomMargin),
                HeightRequest = ChipsHeight
            };
            _newChip = new Chip(TextResources.FilterNew, OnNewChipPressed) {Visible = false};
            _onInPreparingChip = new Chip(TextResources.FilterInPreparing, OnInPreparingChipPressed) {Visible = false};
            _onDeviceChip = new Chip(TextResources.FilterOnDevice, OnOnDeviceChipPressed) {Visible = false};
            _removedChip = new Chip(TextResources.FilterRemoved, OnRemovedChipPressed) {Visible = false};
            _filterChips.PackStart(_newChip);
            _filterChips.PackStart(_onInPreparingChip);
            _filterChips.PackStart(_onDeviceChip);
            _filterChips.PackStart(_removedChip);
        }

        /// <summary>
        /// Pressing a chip clears its flag through the same path as unchecking the matching box.
        /// For example, with New|LoadedOnDevice active, pressing the New chip leaves only
        /// LoadedOnDevice.
        /// </summary>
        private void OnNewChipPressed()
        {
            OnNewCheckChanged(false);
        }

        private void OnInPreparingChipPressed()
        {
            OnInPreparingCheckChanged(false);
        }

        private void OnOnDeviceChipPressed()
        {
            OnOnDeviceCheckChanged(false);
        }

        private void OnRemovedChipPressed()
        {
            OnRemovedCheckChanged(false);
        }

        /// <summary>
        /// The grid is bound directly to the given list. Later rebinds happen in Search.
        /// </summary>
        private static BooksGridView CreateBooksGridView(List<BookViewModel> books)
        {

            return new BooksGridView
            {
                HorizontalPlacement = WidgetPlacement.Center,
                WidthRequest = GridViewWidth,
                HeightRequest = GridViewHeight,
                DataSource = books
            };
        }

        private static VBox CreateMainContainer()
        {
            return new VBox
            {
                MinWidth = WindowWidth,
                MinHeight = WindowHeight
            };
        }

        private static Window CreateWindow(Image icon)
        {
            return new Window
            {
                Title = TextResources.CommonWindowTitle,
                Width = WindowWidth,
                Height = WindowHeight,
                Icon = icon,
                Resizable = false,
                BackgroundColor = Resources.WhiteColor
            };
        }

        private static Label CreateBooksSelectionLabel()
        {
            return new Label
            {
                Margin = new WidgetSpacing(WindowSideMargin, WindowSideMargin, WindowSideMargin, 0),
                HorizontalPlacement = WidgetPlacement.Start,
                VerticalPlacement = WidgetPlacement.Start,
                Font = Resources.FontMontserrat24,
                TextColor = Resources.DarkGreyColor,
                Text = TextResources.BooksSelectionViewTitle
            };
        }

        private static Label CreateBooksSelectionDescriptionLabel()
        {
            return new Label
            {
                MinWidth = GridViewWidth,
                WidthRequest = GridViewWidth,
                Margin = new WidgetSpacing(WindowSideMargin, 0, WindowSideMargin, 0),
                HorizontalPlacement = WidgetPlacement.Start,
                VerticalPlacement = WidgetPlacement.Start,
                Font = Resources.FontArial14,
                TextColor = Resources.GreyColor,
                Wrap = WrapMode.WordAndCharacter,
                Text = TextResources.BooksSelectionViewText
            };
        }

        /// <summary>
        /// The large right margin keeps the entry clear of the filter and info buttons placed at
        /// the right of the canvas.
        /// </summary>
        private static SearchEntry CreateSearchEntry()
        {
            var searchEntry = new SearchEntry
            {
                Margin = new WidgetSpacing(WindowSideMargin, TextTopMargin, SearchEntryRightMargin, 0),
                HeightRequest = 40
            };

            return searchEntry;
        }

        private static Label CreateBooksLeftLabel()
        {
            return new Label
            {
                Margin = new WidgetSpacing(0, 0, 28, 0),
                HorizontalPlacement = WidgetPlacement.End,
                VerticalPlacement = WidgetPlacement.Center,
                Font = Resources.FontArial14,
                TextColor = Resources.GreyColor
            };
        }

        private static HBox CreateStatusContainer()
        {
            return new HBox
            {
                MinHeight = StatusContainerHeight,
                BackgroundColor = Resources.GreyWhiteColor,
                ExpandHorizontal = true,
                VerticalPlacement = WidgetPlacement.Center
            };
        }

        private static CustomButton CreateSynchronizeButton()
        {
            return new CustomButton(null, true)
            {
                Margin = new WidgetSpacing(0, 0, WindowSideMargin, 0),
                Height = 48,
                Width = 173,
                Font = Resources.FontMontserrat16,
                ExpandHorizontal = false,
                ExpandVertical = false,
                Text = TextResources.Synchronize,
                Background = Resources.GreenColor,
                FrameColor = Resources.GreenColor,
                LabelColor = Resources.WhiteColor
            };
        }

        /// <summary>
        /// A centered image and a message, shown instead of the grid when a search finds nothing.
        /// </summary>
        private static VBox CreateEmptySearchResultView()
        {
            var emptyView = new VBox();

            var image = new ImageView(Image.FromStream(ImagesReciever.GetEmbeddedImage(EmptySearchResultImageName)))
            {
                MarginTop = EmptyViewTopMargin,
            };

            emptyView.PackStart(image);

            var label = new Label
            {
                Text = TextResources.NoSearchResultInfo,
                Font = Resources.FontArial14,
                TextColor = Resources.GreyColor,
                MarginTop = TextTopMargin,
                TextAlignment = Alignment.Center,
            };

            emptyView.PackStart(label);

            return emptyView;
        }

        /// <summary>
        /// Any open info popup is closed first. On selection, the background is added and both
        /// buttons are moved from _content onto it, so they stay placed over the full-window layer.
        /// SetInitState syncs the check boxes with the current flags before the popup appears.
        /// </summary>
        private void OnSelectableButtonPressed(bool isSelected)
        {
            if (_isFilterInfoPopupVisible)
            {
                HideFilterInfoPopup();
            }

            if (isSelected)
            {
                _content.AddChild(_popupFiltersBackground, 0, 0);
                _content.RemoveChild(_filterSelectableButton);
                _content.RemoveChild(_infoButton);
                _filterPopup.SetInitState(_filterDeviceBookStatus);
                _popupFiltersBackground.AddChild(_filterSelectableButton, FilterXPosition, FilterButtonYPosition);
                _popupFiltersBackground.AddChild(_infoButton, InfoButtonXPosition, InfoButtonYPosition);
                _popupFiltersBackground.AddChild(_filterPopup, FilterXPosition, PopupYPosition);
                _popupFiltersBackground.AddChild(_filterSeparator, FilterSeparatorXPosition, PopupYPosition);
                _isFilterPopupVisible = true;
            }
            else
            {
                HideFilterPopup();
            }
        }

        /// <summary>
        /// Undoes OnSelectableButtonPressed in reverse. Children come off the background and the
        /// background comes off _content, then the buttons return to _content at the same
        /// coordinates. ResetButton is called so the filter button's state matches the closed
        /// popup.
        /// </summary>
        private void HideFilterPopup()
        {
            _popupFiltersBackground.RemoveChild(_filterPopup);
            _popupFiltersBackground.RemoveChild(_filterSeparator);
            _popupFiltersBackground.RemoveChild(_filterSelectableButton);
            _popupFiltersBackground.RemoveChild(_infoButton);
            _filterSelectableButton.ResetButton();
            _content.RemoveChild(_popupFiltersBackground);
            _content.AddChild(_filterSelectableButton, FilterXPosition, FilterButtonYPosition);
            _content.AddChild(_infoButton, InfoButtonXPosition, InfoButtonYPosition);
            _isFilterPopupVisible = false;
        }

        /// <summary>
        /// Mirrors the filter popup logic for the info popup. It closes the filter popup first and
        /// moves both buttons onto _popupInfoBackground.
        /// </summary>
        private void OnInfoButtonPressed(bool isSelected)
        {
            if (_isFilterPopupVisible)
            {
                HideFilterPopup();
            }

            if (isSelected)
            {
                _content.AddChild(_popupInfoBackground, 0, 0);
                _content.RemoveChild(_filterSelectableButton);
                _content.RemoveChild(_infoButton);
                _popupInfoBackground.AddChild(_filterSelectableButton, FilterXPosition, FilterButtonYPosition);
                _popupInfoBackground.AddChild(_infoButton, InfoButtonXPosition, InfoButtonYPosition);
                _popupInfoBackground.AddChild(_infoPopup, FilterXPosition, InfoPopupYPosition);
                _popupInfoBackground.AddChild(_infoPopupSeparator, SeparatorInfoXPosition, InfoPopupYPosition);
                _isFilterInfoPopupVisible = true;
            }
            else
            {
                HideFilterInfoPopup();
            }
        }

        /// <summary>
        /// A press anywhere on the full-window info background closes the info popup.
        /// </summary>
        private void OnInfoPopupBackgroundPressed(object sender, ButtonEventArgs e)
        {
            HideFilterInfoPopup();
        }

        /// <summary>
        /// Reached from the info button, from a background press, from the popup's own callback,
        /// and from OnSelectableButtonPressed when the filter popup opens.
        /// </summary>
        private void HideFilterInfoPopup()
        {
            _popupInfoBackground.RemoveChild(_infoPopup);
            _popupInfoBackground.RemoveChild(_infoPopupSeparator);
            _popupInfoBackground.RemoveChild(_filterSelectableButton);
            _popupInfoBackground.RemoveChild(_infoButton);
            _content.RemoveChild(_popupInfoBackground);
            _infoButton.ResetButton();
            _content.AddChild(_filterSelectableButton, FilterXPosition, FilterButtonYPosition);
            _content.AddChild(_infoButton, InfoButtonXPosition, InfoButtonYPosition);
            _isFilterInfoPopupVisible = false;
        }

        /// <summary>
        /// A press outside the filter popup, on its background layer, closes it.
        /// </summary>
        private void OnPopupFiltersBackgroundPressed(object sender, ButtonEventArgs e)
        {
            HideFilterPopup();
        }

        /// <summary>
        /// Each check-box handler forwards one fixed flag to UpdateFilter, together with the new
        /// check state.
        /// </summary>
        private void OnNewCheckChanged(bool isSelected)
        {
            UpdateFilter(DeviceBookStatus.New, isSelected);
        }

        private void OnInPreparingCheckChanged(bool isSelected)
        {
            UpdateFilter(DeviceBookStatus.InPreparing, isSelected);
        }

        private void OnOnDeviceCheckChanged(bool isSelected)
        {
            UpdateFilter(DeviceBookStatus.LoadedOnDevice, isSelected);
        }

        private void OnRemovedCheckChanged(bool isSelected)
        {
            UpdateFilter(DeviceBookStatus.RemovedFromDevice, isSelected);
        }

        /// <summary>
        /// Checking ORs the flag into the filter, and unchecking masks it out. For example, with
        /// only New set, unchecking New yields 0, which resets to the default, so all books show
        /// and all chips hide. Chips and results are refreshed after every change.
        /// </summary>
        private void UpdateFilter(DeviceBookStatus flag, bool isSet)
        {
            if (isSet)
            {
                _filterDeviceBookStatus |= flag;
            }
            else
            {
                _filterDeviceBookStatus &= ~flag;
                ResetFilterIfNecessary();
            }

            UpdateChips();
            Search();
        }

        /// <summary>
        /// An empty flag set would match no book, so it is treated as "show everything" by
        /// restoring the default.
        /// </summary>
        private void ResetFilterIfNecessary()
        {
            if (_filterDeviceBookStatus == 0)
            {
                _filterDeviceBookStatus = DefaultFilterDeviceStatus;
            }
        }

        /// <summary>
        /// Runs after the throttle. Search marshals the list swap to the UI thread through
        /// Application.Invoke.
        /// </summary>
        private void OnSearchEntryTextChanged(string text)
        {
            _searchText = text;
            Search();
        }

        /// <summary>
        /// Computes the new list and rebinds the grid inside Application.Invoke. Only one of the
        /// grid and the empty-result view is visible afterwards.
        /// </summary>
        private void Search()
        {
            Application.Invoke(() =>
            {
                _books = DoSearch();
                _booksGridView.DataSource = _books;
                if (_books.Any())
                {
                    _booksGridView.Show();
                    _emptySearchResultBox.Hide();
                }
                else
                {
                    _booksGridView.Hide();
                    _emptySearchResultBox.Show();
                }
            });
        }

        /// <summary>
        /// With the default filter, every chip is hidden even though all four flags are set.
        /// Otherwise each chip's visibility follows its own flag.
        /// </summary>
        private void UpdateChips()
        {
            if (!ShouldUseFilter())
            {
                _newChip.Hide();
                _onInPreparingChip.Hide();
                _onDeviceChip.Hide();
                _removedChip.Hide();
                return;
            }
            UpdateChipVisibility(_newChip, DeviceBookStatus.New);
            UpdateChipVisibility(_onInPreparingChip, DeviceBookStatus.InPreparing);
            UpdateChipVisibility(_onDeviceChip, DeviceBookStatus.LoadedOnDevice);
            UpdateChipVisibility(_removedChip, DeviceBookStatus.RemovedFromDevice);
        }

        /// <summary>
        /// A chip shows when its flag's bit is set in the current filter.
        /// </summary>
        private void UpdateChipVisibility(Chip chip, DeviceBookStatus filter)
        {
            if ((_filterDeviceBookStatus & filter) == 0)
            {
                chip.Hide();
            } else
            {
                chip.Show();
            }
        }

        /// <summary>
        /// Handles four cases: text and filter both absent, filter only, text only, or both. With
        /// neither, _allBooks itself is returned rather than a copy. For example, with filter
        /// LoadedOnDevice and text "ab", only books whose status has that bit and that contain "ab"
        /// are kept.
        /// </summary>
        private List<BookViewModel> DoSearch()
        {
            if (string.IsNullOrEmpty(_searchText))
            {
                return ShouldUseFilter() ? _allBooks.Where(x => (x.DeviceStatus & _filterDeviceBookStatus) != 0).ToList() : _allBooks;
            }
            return ShouldUseFilter() ? _allBooks.Where(x => (x.DeviceStatus & _filterDeviceBookStatus) != 0 && x.ContainsText(_searchText)).ToList() : _allBooks.Where(x => x.ContainsText(_searchText)).ToList();            
        }

        /// <summary>
        /// Any value other than the all-flags default counts as an active filter, including a
        /// filter with three of the four flags.
        /// </summary>
        private bool ShouldUseFilter()
        {
            return _filterDeviceBookStatus != DefaultFilterDeviceStatus;
        }

        /// <summary>
        /// Only a left click publishes the lists, but MarkInteraction is called for any button.
        /// </summary>
        private void SynchronizeButtonClick(object sender, ButtonEventArgs e)
        {
            if (e.Button == PointerButton.Left)
            {
                // Books that are selected, or still preparing, go into the send list, and every
                // other book in _allBooks goes into the remove list. Grouping by the same key twice
                // gives two disjoint arrays. If a group is empty, its key is missing from the
                // dictionary and an empty array is used instead of throwing.
                var booksToSend = _allBooks
                    .GroupBy(b => b.IsSelected || b.IsPreparing())
                    .ToDictionary(group => group.Key,
                        group => @group.Select(x => x.Id).ToArray())
                    .GetValueOrDefault(true, () => Array.Empty<long>());
                var booksToRemove = _allBooks
                    .GroupBy(b => b.IsSelected || b.IsPreparing())
                    .ToDictionary(group => group.Key,
                        group => @group.Select(x => x.Id).ToArray())
                    .GetValueOrDefault(false, () => Array.Empty<long>());

                // Publishes send ids first and remove ids second. Together they cover every book
                // in _allBooks, whatever filter or search is shown.
                _booksSelectedSubject.OnNext((booksToSend, booksToRemove));
            }

            MarkInteraction();
        }

        /// <summary>
        /// For example, a maximum of 5 with 2 selected New books formats the label with 3 and 5.
        /// </summary>
        private void UpdateBooksLeft()
        {
            int selectedNewBooksCount = CountSelectedNewBooks(_allBooks);
            int booksLeft = _maxNewBooksToSelect - selectedNewBooksCount;
            _booksLeftLabel.Text = string.Format(TextResources.BooksLeft, booksLeft, _maxNewBooksToSelect);
        }

        /// <summary>
        /// The index refers to the displayed _books, so the click maps to the book shown at that
        /// position in the current filtered list.
        /// </summary>
        private void HandleItemClicked(int itemIndex)
        {
            var selectedBook = _books[itemIndex];
            // Books still preparing or with unknown status cannot be toggled.
            if (selectedBook.IsPreparing() || selectedBook.HasUnknownStatus())
            {
                return;
            }

            // Selecting another new book is refused once the limit is reached, but deselecting is
            // always allowed. With a maximum of 3 and 3 selected, a fourth unselected new book
            // ignores the click.
            if (selectedBook.IsNewAndUnselected() && CountSelectedNewBooks(_allBooks) >= _maxNewBooksToSelect)
            {
                return;
            }

            selectedBook.IsSelected = !selectedBook.IsSelected;
            UpdateBooksLeft();
            MarkInteraction();
        }

        /// <summary>
        /// Counts across all books, not only the filtered ones. Status must equal New exactly, so a
        /// value combining New with another flag is not counted.
        /// </summary>
        private int CountSelectedNewBooks(IEnumerable<BookViewModel> books)
        {
            return books
                .Count(b => b.DeviceStatus == DeviceBookStatus.New && b.IsSelected);
        }

        /// <summary>
        /// The filter background's handler is detached only when disposing. Clearing the
        /// CompositeDisposable disposes the grid and search subscriptions in both paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                _popupFiltersBackground.ButtonPressed -= OnPopupFiltersBackgroundPressed;
            }

            _subscriptions.Clear();
        }
    }
}
