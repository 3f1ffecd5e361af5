/*
 * Shows books on macOS as a vertical grid of fixed-size cells and turns clicks on them into item
 * indexes. The backend wraps an NSCollectionView in a scroll view, gives it a data source over an
 * array of book view models, and keeps that same array so an index found there matches a cell's
 * position. Each cell is a BookItemController whose BookItemView lays out the cover, a device
 * status badge, a check mark, the title and the author. A mouse-up on a cell publishes a
 * BookClicked event. The backend listens for that event on the hub, looks the book up in its array
 * and pushes the book's index to ItemClickedStream.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using AppKit;
using CoreGraphics;
using Foundation;
using Ralmetra.Kindle.Common;
using Ralmetra.Kindle.Common.Events;
using Ralmetra.Kindle.Common.Extensions;
using Ralmetra.Kindle.Common.Models;
using Ralmetra.Kindle.Common.Widgets;
using Ralmetra.Kindle.OSX.Extensions;
using Ralmetra.Kindle.Utils.Client;
using Ralmetra.Kindle.Utils.Client.Extensions;
using Optional;
using Optional.Linq;
using Xwt;
using Xwt.Backends;
using Xwt.Mac;
using Xwt.Drawing;

namespace Ralmetra.Kindle.OSX.Widgets
{
    using Resources = Ralmetra.Kindle.Common.Resources;

    public class BooksGridViewBackend : ViewBackend, IBooksGridViewBackend
    {
        /// <summary>
        /// Cell size in points for the flow layout. With zero spacing the cells touch. The 245
        /// height equals the item view's 110-point text section plus its 135-point cover area.
        /// </summary>
        private const int ItemWidth = 100;
        private const int ItemHeight = 245;

        /// <summary>
        /// Backs ItemClickedStream and is fed only by HandleBookClicked, with an index into _books.
        /// </summary>
        private readonly Subject<int> _itemClickedSubject = new Subject<int>();

        /// <summary>
        /// Holds the one hub subscription made in Initialize so that Dispose can end it.
        /// </summary>
        private readonly SerialDisposable _bookClickedSubscription = new SerialDisposable();


        private BooksCollectionView _collectionView;

        /// <summary>
        /// The same array the current data source reads, so Array.IndexOf on it gives the cell
        /// position. It is empty when no source is set.
        /// </summary>
        private IReadOnlyBookViewModel[] _books = Array.Empty<IReadOnlyBookViewModel>();
        
        public IObservable<int> ItemClickedStream => _itemClickedSubject.AsObservable();

        /// <summary>
        /// Builds the view tree before subscribing, so a click is never handled without a
        /// collection view. Books that are not in _books are dropped in HandleBookClicked.
        /// </summary>
        public override void Initialize()
        {
            _collectionView = CreateBooksCollectionView();
            ViewObject = CreateBooksScrollView(_collectionView);

            _bookClickedSubscription.Disposable = EventsHub.EventsStream<BooksSelectionViewEvents.BookClicked>()
                .Select(ev => ev.Book)
                .Subscribe(HandleBookClicked);
        }

        private static BooksCollectionView CreateBooksCollectionView()
        {
            var collectionView = new BooksCollectionView
            {
                CollectionViewLayout = CreateCollectionViewLayout(),
                WantsLayer = true
            };
            // This identifier must match the one BooksDataSource passes to MakeItem, so that its
            // cells are BookItemController instances.
            collectionView.RegisterClassForItem(typeof(BookItemController), "BookItemView");
            return collectionView;
        }

        private static NSCollectionViewFlowLayout CreateCollectionViewLayout()
        {
            return new NSCollectionViewFlowLayout
            {
                ScrollDirection = NSCollectionViewScrollDirection.Vertical,
                ItemSize = new CGSize(ItemWidth, ItemHeight),
                MinimumInteritemSpacing = 0,
                MinimumLineSpacing = 0,
            };
        }

        /// <summary>
        /// Only vertical scrolling is enabled, and the vertical flow layout wraps the 100-point
        /// cells into rows that grow downward.
        /// </summary>
        private static BooksScrollView CreateBooksScrollView(BooksCollectionView collectionView)
        {
            return new BooksScrollView
            {
                AutohidesScrollers = true,
                HasVerticalScroller = true,
                HasHorizontalScroller = false,
                DocumentView = collectionView,
            };
        }

        /// <summary>
        /// A null sequence clears the grid. Otherwise the sequence is copied into a new array once,
        /// so later changes to the caller's collection reach the grid only through another
        /// SetSource call.
        /// </summary>
        public void SetSource(IEnumerable<IReadOnlyBookViewModel> books)
        {
            books.SomeNotNull().Select(x => x.ToArray()).Match(
                x => UpdateDataSource(x),
                () => ClearDataSource());
        }

        /// <summary>
        /// Points _books and the data source at the same array. HandleBookClicked relies on this to
        /// turn a book into its cell index.
        /// </summary>
        private void UpdateDataSource(IReadOnlyBookViewModel[] books)
        {
            _books = books;
            _collectionView.DataSource = new BooksDataSource(books);
        }

        /// <summary>
        /// Detaches the data source and empties _books, so no later click maps to an index.
        /// </summary>
        private void ClearDataSource()
        {
            _collectionView.DataSource = null;
            _books = Array.Empty<IReadOnlyBookViewModel>();
        }

        /// <summary>
        /// Finds the clicked book with Array.IndexOf, which uses the view model's Equals. A book
        /// that is not in the current array gives -1, and nothing is emitted. With three books, a
        /// click on the second emits 1.
        /// </summary>
        private void HandleBookClicked(IReadOnlyBookViewModel book)
        {
            var itemIndex = Array.IndexOf(_books, book);
            if (itemIndex == -1) return;
            _itemClickedSubject.OnNext(itemIndex);
        }

        /// <summary>
        /// Ends the hub subscription, then detaches the data source and empties _books.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                _bookClickedSubscription.Dispose();
                ClearDataSource();
            }
            
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Cell view laid out in AppKit's default bottom-left coordinates. The text section covers y 0
    /// to 110, and the cover area sits above it from y 110 up to 245.
    /// </summary>
    [Register("BookItemView")]
    public class BookItemView : NSView
    {
        private const int MaxTextLength = 40;
        private const int ItemHeight = 245;

        private const int CoverWidth = 90;
        private const int CoverMaxHeight = 135;

        /// <summary>
        /// The text area below the cover is 110 points high with its top 10 left empty. That leaves
        /// 100 points, in which the title hangs from the top and the author sits beneath it.
        /// </summary>
        private const int TextSectionHeight = 110;
        private const int TextSectionTopMargin = 10;
        private const int TextSectionContentHeight = TextSectionHeight - TextSectionTopMargin;

        /// <summary>
        /// The badge's right edge lands 5 points past the cover's right edge, and its top sits 5
        /// points below the cover top. The bottom padding is passed to SizeThatFits.
        /// </summary>
        private const int DeviceStatusLeftMargin = 5;
        private const int DeviceStatusBottomPadding = 2;
        private const int DeviceStatusTopMargin = 5;

        /// <summary>
        /// Alpha of the white fog over the cover: 0.8 when fog is requested and fully clear when it
        /// is not.
        /// </summary>
        private const double SelectedBookAlpha = 0.8;
        private const double UnselectedBookAlpha = 0.0;

        private const String CheckButtonImageName = "check_button.png";

        /// <summary>
        /// Size of the placeholder cover, and also the largest height the cover image view's frame
        /// allows.
        /// </summary>
        private static readonly CGSize CoverSize = new CGSize(CoverWidth, CoverMaxHeight);
        /// <summary>
        /// Caps each title line at 14 points in the title paragraph style.
        /// </summary>
        private static readonly nfloat TitleLineHeight = 14f;

        private NSImageView _coverImageView;
        private NSBox _coverFogView;

        private NSTextField _deviceStatusLabel;
        private NSImageView _checkButtonImageView;

        private NSTextField _titleLabel;
        /// <summary>
        /// Built once in Initialize and reused for every title string set on this cell.
        /// </summary>
        private NSMutableDictionary _titleTextAttributes;

        private NSTextField _authorLabel;

        public BookItemView(IntPtr handle) : base(handle)
        {
            Initialize();
        }

        [Export("initWithCoder:")]
        public BookItemView(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        /// <summary>
        /// Subviews are added back to front: the cover, the white fog over it, the status badge and
        /// check mark on top, and then the text labels. Only the cover gets a frame here; the
        /// others get theirs in the Update methods.
        /// </summary>
        private void Initialize()
        {
            _coverImageView = CreateCoverImageView();
            AddSubview(_coverImageView);

            _coverFogView = CreateCoverFogView();
            AddSubview(_coverFogView);

            _deviceStatusLabel = CreateDeviceStatusLabel();
            AddSubview(_deviceStatusLabel);

            _checkButtonImageView = CreateCheckButtonImageView();
            AddSubview(_checkButtonImageView);

            _titleTextAttributes = CreateTitleTextAttributes();
            _titleLabel = CreateTitleLabel();
            AddSubview(_titleLabel);

            _authorLabel = CreateAuthorLabel();
            AddSubview(_authorLabel);
        }

        /// <summary>
        /// The font is added only when the Montserrat font resolves to an NSFont. Otherwise the
        /// title keeps the label's default font, but still gets the centered, 14-point-line
        /// paragraph style and the dark grey color.
        /// </summary>
        private NSMutableDictionary CreateTitleTextAttributes()
        {
            var paragraphStyle = new NSMutableParagraphStyle
            {
                Alignment = NSTextAlignment.Center,
                LineSpacing = 0,
                MaximumLineHeight = TitleLineHeight
            };
            var attributes = new NSMutableDictionary();
            Resources.FontMontserrat11
                .ToNSFont()
                .MatchSome(font => attributes.Add(NSStringAttributeKey.Font, font));
            attributes.Add(NSStringAttributeKey.ForegroundColor, Resources.DarkGreyColor.ToNSColor());
            attributes.Add(NSStringAttributeKey.ParagraphStyle, paragraphStyle);
            return attributes;
        }

        private NSImageView CreateCheckButtonImageView()
        {
            return new NSImageView
            {
                Image = LoadCheckButtonImage(),
                ImageAlignment = NSImageAlignment.Center
            };
        }

        /// <summary>
        /// Reads the embedded check image and disposes the stream once the NSImage has been created
        /// from it.
        /// </summary>
        private NSImage LoadCheckButtonImage()
        {
            using (var stream = ImagesReciever.GetEmbeddedImage(CheckButtonImageName))
            {
                return NSImage.FromStream(stream);
            }
        }

        /// <summary>
        /// A custom box with no border and no title acts as a plain color fill. UpdateOpacity later
        /// changes its alpha.
        /// </summary>
        private NSBox CreateCoverFogView()
        {
            return new NSBox
            {
                BoxType = NSBoxType.NSBoxCustom,
                BorderWidth = 0,
                FillColor = Resources.WhiteColor.ToNSColor(),
                Title = String.Empty
            };
        }

        /// <summary>
        /// Fixed 90x135 frame above the text section. Bottom alignment keeps a shorter resized
        /// cover resting on the text section, which matches the frames from
        /// CalculateCoverImageFrame.
        /// </summary>
        private NSImageView CreateCoverImageView()
        {
            return new NSImageView
            {
                Frame = new CGRect(0, TextSectionHeight, CoverWidth, CoverMaxHeight),
                ImageAlignment = NSImageAlignment.Bottom
            };
        }

        private NSTextField CreateDeviceStatusLabel()
        {
            var label = CreateLabel();
            label.SetFont(Resources.FontArial8Bold);
            return label;
        }

        /// <summary>
        /// The title is set as an attributed string that carries its font, color and paragraph
        /// style, so only the background is configured here.
        /// </summary>
        private NSTextField CreateTitleLabel()
        {
            var label = CreateLabel();
            label.AllowsEditingTextAttributes = true;
            label.DrawsBackground = false;
            label.BackgroundColor = NSColor.Clear;
            return label;
        }

        private NSTextField CreateAuthorLabel()
        {
            var label = CreateLabel();
            label.SetFont(Resources.FontArial11);
            label.TextColor = Resources.GreyColor.ToNSColor();
            label.DrawsBackground = false;
            label.BackgroundColor = NSColor.Clear;
            return label;
        }

        private NSTextField CreateLabel()
        {
            return new NSTextField
            {
                Alignment = NSTextAlignment.Center,
                Editable = false,
                Bezeled = false,
            };
        }

        /// <summary>
        /// The title must be laid out before the author, because the author is placed using the
        /// title's new height, read back from the title frame.
        /// </summary>
        public void UpdateViews(IReadOnlyBookViewModel model)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));

            UpdateCover(model);

            var title = model.Title.ValueOr(String.Empty);
            UpdateTitleLabel(title);

            var author = model.Author.ValueOr(String.Empty);
            var titleHeight = _titleLabel.Frame.Height;
            UpdateAuthorLabel(author, titleHeight);

            UpdateOpacity(model.CanShowOpacity);
            UpdateSelection(model.IsSelected);
        }

        /// <summary>
        /// Also runs on its own when CoverPath changes. The fog box and the check mark take the
        /// cover image's own frame, so they cover just the visible image, and the badge is placed
        /// against that image's height.
        /// </summary>
        public void UpdateCover(IReadOnlyBookViewModel model)
        {
            if (model == null) throw new ArgumentNullException(nameof(model));

            var coverImage = LoadCoverImage(model.CoverPath);
            _coverImageView.Image = coverImage;

            var coverFrame = CalculateCoverImageFrame(coverImage);
            _coverFogView.Frame = coverFrame;
            _checkButtonImageView.Frame = coverFrame;
            UpdateDeviceStatusLabel(model.DeviceStatus, coverImage.Size.Height);
        }

        /// <summary>
        /// Starts at the top of the text section and takes the image's height, so a 90x120 cover
        /// gives a frame from y 110 to 230.
        /// </summary>
        private CGRect CalculateCoverImageFrame(NSImage coverImage)
        {
            return new CGRect(0f, TextSectionHeight, CoverWidth, coverImage.Size.Height);
        }

        /// <summary>
        /// Sizes the badge to fit within the cover width and height, then anchors it to the cover's
        /// top right corner. With a 135-point cover and a 40x12 badge, x = 90 - 40 + 5 = 55 and y =
        /// 110 + 135 - 12 - 5 = 228.
        /// </summary>
        private void UpdateDeviceStatusLabel(DeviceBookStatus status, nfloat coverHeight)
        {
            _deviceStatusLabel.StringValue = status.ToStatusText().ToUpper();
            _deviceStatusLabel.TextColor = status.ToTextColor().ToNSColor();
            _deviceStatusLabel.BackgroundColor = status.ToBackgroundColor().ToNSColor();

            var size = _deviceStatusLabel.SizeThatFits(new CGSize(CoverWidth, coverHeight), DeviceStatusBottomPadding);
            var originX = CoverWidth - size.Width + DeviceStatusLeftMargin;
            var originY = TextSectionHeight + coverHeight - size.Height - DeviceStatusTopMargin;
            _deviceStatusLabel.Frame = new CGRect(new CGPoint(originX, originY), size);
        }

        /// <summary>
        /// Hangs the title from the top of the 100-point content area and centers it horizontally.
        /// A title 28 points high lands at y 72.
        /// </summary>
        private void UpdateTitleLabel(string title)
        {
            var titleText = title.Ellipsize(MaxTextLength);
            _titleLabel.AttributedStringValue = new NSAttributedString(
                titleText, _titleTextAttributes);

            var titleSize = _titleLabel.SizeThatFits(new CGSize(CoverWidth, TextSectionContentHeight));
            var originX = (CoverWidth - titleSize.Width) / 2f;
            var originY = TextSectionContentHeight - titleSize.Height;
            _titleLabel.Frame = new CGRect(new CGPoint(originX, originY), titleSize);
        }

        /// <summary>
        /// Places the author directly under the title, in the height the title leaves, floored at
        /// zero. With a 28-point title and a 14-point author, the author's y = 100 - 28 - 14 = 58.
        /// </summary>
        private void UpdateAuthorLabel(string author, nfloat titleHeight)
        {
            _authorLabel.StringValue = author.Ellipsize(MaxTextLength);

            var availableAuthorHeight = Math.Max(0, TextSectionContentHeight - titleHeight);
            var authorSize = _authorLabel.SizeThatFits(new CGSize(CoverWidth, availableAuthorHeight));
            var originX = (CoverWidth - authorSize.Width) / 2f;
            var originY = TextSectionContentHeight - titleHeight - authorSize.Height;
            _authorLabel.Frame = new CGRect(new CGPoint(originX, originY), authorSize);
        }

        /// <summary>
        /// True draws the white fog over the cover at 0.8 alpha; false makes it fully transparent.
        /// </summary>
        public void UpdateOpacity(Boolean showFog)
        {
            var actualAlpha = showFog ? SelectedBookAlpha : UnselectedBookAlpha;
            _coverFogView.FillColor = Resources.WhiteColor.WithAlpha(actualAlpha).ToNSColor();
        }

        /// <summary>
        /// The check mark is visible only for a selected book.
        /// </summary>
        public void UpdateSelection(Boolean isSelected)
        {
            _checkButtonImageView.Hidden = !isSelected;
        }

        /// <summary>
        /// Every failure gives the placeholder: no path, a path that is not an existing file, a
        /// file NSImage finds no valid data in, or an exception while reading, which is also
        /// logged.
        /// </summary>
        private NSImage LoadCoverImage(Option<String> imagePath)
        {
            return imagePath.Map(path =>
            {
                if (!File.Exists(path))
                {
                    return CreatePlaceholderImage();
                }

                try
                {
                    return LoadCoverImageFromFile(path)
                        .ValueOr(CreatePlaceholderImage);
                }
                catch (Exception ex)
                {
                    this.LogError("LoadCoverImage exception", ex);
                    return CreatePlaceholderImage();
                }
            }).ValueOr(CreatePlaceholderImage);
        }

        /// <summary>
        /// Returns None when the file yields no valid image data. Otherwise it returns the image
        /// resized to the 90-point cover width.
        /// </summary>
        private Option<NSImage> LoadCoverImageFromFile(string imagePath)
        {
            using (var fileStream = File.OpenRead(imagePath))
            using (var loadedImage = NSImage.FromStream(fileStream))
            {
                if (!loadedImage.HasValidData()) return Option.None<NSImage>();

                var resizedCoverHeight = CalculateResizedCoverHeight(loadedImage);
                return loadedImage
                    .Resize(new CGSize(CoverWidth, resizedCoverHeight))
                    .Some();
            }
        }

        /// <summary>
        /// Scales the height by the same factor as the width, so the aspect ratio is kept. When
        /// HasValidCoverAspectRatio rejects the image, the full 135-point height is used instead. A
        /// 600x800 cover scales by 0.15 to 120 points, and a 600x900 cover to 135.
        /// </summary>
        private nfloat CalculateResizedCoverHeight(NSImage image)
        {
            if (!image.HasValidCoverAspectRatio())
            {
                return CoverMaxHeight;
            }

            return image.Size.Height * CalculateResizedCoverScale(image);
        }

        private nfloat CalculateResizedCoverScale(NSImage image)
        {
            return CoverWidth / image.Size.Width;
        }

        /// <summary>
        /// Fills a 90x135 image with the placeholder color by drawing between LockFocus and
        /// UnlockFocus.
        /// </summary>
        private static NSImage CreatePlaceholderImage()
        {
            var placeholder = new NSImage(CoverSize);
            placeholder.LockFocus();
            Resources.CoverPlaceholderColor.ToNSColor().DrawSwatchInRect(new CGRect(CGPoint.Empty, CoverSize));
            placeholder.UnlockFocus();
            return placeholder;
        }
    }
    
    /// <summary>
    /// Controller for one grid cell. It pushes its model into the BookItemView, keeps the view in
    /// step with IsSelected and CoverPath changes while subscribed, and reports mouse-ups as
    /// BookClicked events.
    /// </summary>
    [Register("BookItemController")]
    public class BookItemController : NSCollectionViewItem
    {
        /// <summary>
        /// None until BooksDataSource assigns a book.
        /// </summary>
        private Option<IReadOnlyBookViewModel> _model;
        /// <summary>
        /// Holds the PropertyChanged subscriptions for the current model. Clear disposes them and
        /// leaves the container usable for the next model.
        /// </summary>
        private readonly CompositeDisposable _modelPropertyChangedSubscriptions = new CompositeDisposable();

        public BookItemController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public BookItemController(NSCoder coder) : base(coder)
        {
        }
        
        public BookItemController() : base("BookItemView", NSBundle.MainBundle)
        {
        }

        public Option<IReadOnlyBookViewModel> Model
        {
            get => _model;
            set => SetModel(value);
        }

        /// <summary>
        /// None when View is not a BookItemView, and in that case every view update below does
        /// nothing.
        /// </summary>
        private Option<BookItemView> ItemView => (View as BookItemView).SomeNotNull();

        /// <summary>
        /// Drops the old model's subscriptions first, so the cell stops reacting to the previous
        /// book, then redraws for the new book and subscribes to it. An empty model only clears.
        /// </summary>
        private void SetModel(Option<IReadOnlyBookViewModel> model)
        {
            _model = model;
            ClearPropertyChangedSubscriptions();
            model.Match(book =>
            {
                UpdateViews(book);
                SubscribeToPropertyChanged(book);
            }, ClearPropertyChangedSubscriptions);
        }

        /// <summary>
        /// Attaches two PropertyChanged handlers to the same book. An IsSelected change refreshes
        /// the fog and the check mark, and a CoverPath change reloads the cover. Both handlers are
        /// removed when the container is cleared.
        /// </summary>
        private void SubscribeToPropertyChanged(IReadOnlyBookViewModel book)
        {
            Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                    handler => book.PropertyChanged += handler,
                    handler => book.PropertyChanged -= handler
                ).Where(ev => ev.Sender is IReadOnlyBookViewModel && ev.EventArgs.PropertyName == nameof(IReadOnlyBookViewModel.IsSelected))
                .Select(ev => ev.Sender as IReadOnlyBookViewModel)
                .Subscribe(b => UpdateSelection(b.IsSelected))
                .DisposeWith(_modelPropertyChangedSubscriptions);
            
            Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                    handler => book.PropertyChanged += handler,
                    handler => book.PropertyChanged -= handler
                ).Where(ev => ev.Sender is IReadOnlyBookViewModel && ev.EventArgs.PropertyName == nameof(IReadOnlyBookViewModel.CoverPath))
                .Select(ev => ev.Sender as IReadOnlyBookViewModel)
                .Subscribe(UpdateCover)
                .DisposeWith(_modelPropertyChangedSubscriptions);
        }

        private void ClearPropertyChangedSubscriptions()
        {
            _modelPropertyChangedSubscriptions.Clear();
        }

        private void UpdateViews(IReadOnlyBookViewModel book)
        {
            ItemView.MatchSome(view => view.UpdateViews(book));
        }

        /// <summary>
        /// Selection drives both the fog and the check mark, so a selected book shows a faded cover
        /// with the mark on it.
        /// </summary>
        private void UpdateSelection(Boolean isSelected)
        {
            ItemView.MatchSome(view =>
            {
                view.UpdateOpacity(isSelected);
                view.UpdateSelection(isSelected);
            });
        }

        private void UpdateCover(IReadOnlyBookViewModel book)
        {
            ItemView.MatchSome(view =>
            {
                view.UpdateCover(book);
            });
        }

        /// <summary>
        /// Publishes the cell's book on the hub, and BooksGridViewBackend turns it into an index on
        /// ItemClickedStream. A cell with no model publishes nothing.
        /// </summary>
        public override void MouseUp(NSEvent theEvent)
        {
            var model = Model;
            model.MatchSome(book => BooksSelectionViewEvents.BookClicked.Publish(book));
        }

        /// <summary>
        /// When the cell appears, refreshes selection and subscribes again to the model's changes.
        /// Models for which IsPreparing is true are skipped.
        /// </summary>
        public override void ViewDidAppear()
        {
            base.ViewDidAppear();
            _model.Filter(m => !m.IsPreparing()).MatchSome(model =>
            {
                UpdateSelection(model.IsSelected);
                SubscribeToPropertyChanged(model);
            });
        }

        /// <summary>
        /// Stops reacting to model changes while the cell is off screen.
        /// </summary>
        public override void ViewDidDisappear()
        {
            ClearPropertyChangedSubscriptions();
            base.ViewDidDisappear();
        }
    }

    /// <summary>
    /// Lets Xwt treat the scroll view as the backend's native view object.
    /// </summary>
    class BooksScrollView : NSScrollView, IViewObject
    {
        public NSView View => this;
        public ViewBackend Backend { get; set; }
    }

    class BooksCollectionView : NSCollectionView, IViewObject
    {
        public NSView View => this;
        public ViewBackend Backend { get; set; }
    }

    /// <summary>
    /// One-section source over a fixed array. The item count is the array's length, and item N gets
    /// the book at index N.
    /// </summary>
    class BooksDataSource : NSCollectionViewDataSource
    {
        private readonly IReadOnlyBookViewModel[] _books;

        public BooksDataSource(IReadOnlyBookViewModel[] books)
        {
            _books = books ?? throw new ArgumentNullException(nameof(books));
        }

        /// <summary>
        /// Makes a cell under the identifier registered in CreateBooksCollectionView and assigns
        /// its book, which starts the controller's redraw and subscriptions. A cell of any other
        /// type is returned without a model.
        /// </summary>
        public override NSCollectionViewItem GetItem(NSCollectionView collectionView, NSIndexPath indexPath)
        {
            var item = collectionView.MakeItem("BookItemView", indexPath);
            (item as BookItemController).SomeNotNull().MatchSome(bookItem =>
            {
                bookItem.Model = _books[(int)indexPath.Item].Some();
            });
            return item;
        }

        public override nint GetNumberofItems(NSCollectionView collectionView, nint section)
        {
            return _books.Length;
        }

        public override nint GetNumberOfSections(NSCollectionView collectionView)
        {
            return 1;
        }
    }
}
