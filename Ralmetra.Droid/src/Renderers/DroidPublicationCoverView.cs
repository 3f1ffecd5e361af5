/*
 * Shows a publication's cover inside an inflated layout, with a download-state button and an
 * options button, and keeps them in step with an optional publication model. Setting
 * PublicationModel copies the model's opacity, format icons, reading progress, state info and
 * download flags into the cover image. It then loads the cover through Glide, using request
 * options cached per placeholder and size. Change notifications reach the view through
 * OnModelPropertyChanged and OnModelPublicationPropertyChanged, which refresh only the affected
 * part and pass every notification on to the download-state button. Size, margin and alignment
 * setters convert dp to pixels and adjust minimum sizes and layout rules, and do nothing once the
 * view is disposed.
 */
namespace Ralmetra.Droid.Renderers
{
    using System;
    using System.ComponentModel;
    using System.Windows.Input;
    using global::Android.Content;
    using global::Android.Runtime;
    using global::Android.Util;
    using global::Android.Views;
    using global::Android.Widget;
    using Bumptech.Glide;
    using Bumptech.Glide.Request;
    using Ralmetra.Controls.Effects;
    using Ralmetra.Core.Utils.Client;
    using Ralmetra.Droid.Extensions;
    using Ralmetra.Droid.Renderers.CoverView;
    using Ralmetra.Mobile.Common;
    using Ralmetra.Shelf.Publication;
    using Ralmetra.Theme;
    using Optional;
    using Optional.Linq;
    using Optional.Unsafe;

    public class DroidPublicationCoverView : FrameLayout
    {
        /// <summary>
        /// Cover opacity for a model with ShowTransparentCover: 0.4 on a light theme and 0.8 on a
        /// dark one. Otherwise, or with no model, NormalCoverOpacity of 1 applies.
        /// </summary>
        private const double TransparentCoverOpacityDark = 0.8;
        private const double TransparentCoverOpacityLight = 0.4;
        private const double NormalCoverOpacity = 1;
        /// <summary>
        /// Height-to-width ratio used by SetCoverWidth: a width of 100 dp yields a CoverHeight of
        /// 150 dp.
        /// </summary>
        private const double AspectRatioCoverHeight = 1.5;
        /// <summary>
        /// Root of the inflated publication_cover_view layout; Init throws if inflation yields no
        /// ViewGroup.
        /// </summary>
        private ViewGroup _containerView;

        private DroidCoverImage _coverImage;

        private DroidDownloadStateButton _downloadStateButton;
        /// <summary>
        /// Held as an option so Dispose can detach the click handler and then drop the reference.
        /// </summary>
        private Option<View> _showOptionsButton;

        /// <summary>
        /// Glide request options last built by LoadCover, together with the placeholder id and dp
        /// size they were built for; they are reused while all three still match.
        /// </summary>
        private Option<CoverViewParameters> _coverViewParameters;
        /// <summary>
        /// Set by Dispose; from then on the setters and change handlers return without touching the
        /// child views.
        /// </summary>
        private bool _isDisposed;
        private Option<IPublicationModel> _publicationModel;
        private int _coverWidth;
        private int _coverHeight;
        private bool _showReadProgress;
        private ICommand _stateButtonCommand;
        private bool _showOptions;
        /// <summary>
        /// These defaults only record state: the inflated layout keeps its own margins and
        /// alignment until the corresponding setter runs.
        /// </summary>
        private Xamarin.Forms.Thickness _coverMargin = new Xamarin.Forms.Thickness(0);
        private Xamarin.Forms.LayoutOptions _coverVerticalOptions = Xamarin.Forms.LayoutOptions.End;

        public DroidPublicationCoverView(Context context) : base(context)
        {
            Init();
        }

        public DroidPublicationCoverView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public DroidPublicationCoverView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context,
            attrs,
            defStyleAttr)
        {
            Init();
        }

        public DroidPublicationCoverView(Context context,
            IAttributeSet attrs,
            int defStyleAttr,
            int defStyleRes) : base(
            context,
            attrs,
            defStyleAttr,
            defStyleRes)
        {
            Init();
        }

        protected DroidPublicationCoverView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference,
            transfer)
        {
            Init();
        }

        /// <summary>
        /// Drawable resource used as Glide placeholder and error image. It is also loaded directly
        /// when the model's CoverUrl equals Consts.PlaceholderSource. A change takes effect on the
        /// next LoadCover, which then rebuilds the cached options.
        /// </summary>
        public int PlaceholderDrawableId { get; set; } = Resource.Mipmap.BookCoverPlaceholder;

        public Option<IPublicationModel> PublicationModel
        {
            get => _publicationModel;
            set => SetPublicationModel(value);
        }

        public Xamarin.Forms.Thickness CoverMargin
        {
            get => _coverMargin;
            set => SetCoverMargin(value);
        }

        /// <summary>
        /// Setting the width also sets CoverHeight to 1.5 times it, so set CoverHeight after
        /// CoverWidth when a different height is wanted.
        /// </summary>
        public int CoverWidth
        {
            get => _coverWidth;
            set => SetCoverWidth(value);
        }

        public int CoverHeight
        {
            get => _coverHeight;
            set => SetCoverHeight(value);
        }

        public Xamarin.Forms.LayoutOptions CoverVerticalOptions
        {
            get => _coverVerticalOptions;
            set => SetCoverVerticalOptions(value);
        }

        public bool ShowReadProgress
        {
            get => _showReadProgress;
            set => SetShowReadProgress(value);
        }

        public ICommand StateButtonCommand
        {
            get => _stateButtonCommand;
            set => SetStateButtonCommand(value);
        }

        public bool ShowOptions
        {
            get => _showOptions;
            set => SetShowOptions(value);
        }

        public DroidCoverImage CoverImage => _coverImage;

        /// <summary>
        /// Receives the current model as its parameter when the options button is clicked.
        /// </summary>
        public ICommand ShowOptionsCommand { get; set; }

        private void Init()
        {
            // Inflates the layout attached to this view. The two buttons then get their ids
            // replaced by values from UiId, so the layout's resource ids no longer find them
            // afterwards.
            _containerView = Inflate(Context, Resource.Layout.publication_cover_view, this) as ViewGroup;
            if (_containerView == null)
            {
                throw new ArgumentNullException(nameof(_containerView));
            }

            _coverImage = _containerView.FindViewById<DroidCoverImage>(Resource.Id.iv_card_view_image);
            _downloadStateButton = _containerView.FindViewById<DroidDownloadStateButton>(Resource.Id.downloadStateButton);
            _downloadStateButton.Id = UiId.PublicationDownloadStateButton.ToAndroid();

            var showOptionsButton = _containerView.FindViewById(Resource.Id.btn_show_options);
            showOptionsButton.Id = UiId.ShowPublicationOptionsButton.ToAndroid();
            showOptionsButton.Click += ShowOptionsButtonClick;
            _showOptionsButton = showOptionsButton.Some();
        }

        private void ShowOptionsButtonClick(object sender, EventArgs e)
        {
            // Nothing runs when no model is set or ShowOptionsCommand is null.
            PublicationModel.MatchSome(model =>
            {
                ShowOptionsCommand?.Execute(model);
            });
        }

        protected override void Dispose(bool disposing)
        {
            // The flag is set before cleanup, so a second Dispose call skips it.
            if (!_isDisposed && disposing)
            {
                _isDisposed = true;
                PublicationModel = Option.None<IPublicationModel>();
                _showOptionsButton.MatchSome(x =>
                {
                    x.Click -= ShowOptionsButtonClick;
                });

                _showOptionsButton = Option.None<View>();

                // Releases the cached Glide request options built by LoadCover.
                _coverViewParameters.MatchSome(x =>
                {
                    x.RequestOptions.Dispose();
                });

                _coverViewParameters = Option.None<CoverViewParameters>();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Refreshes only the part of the cover tied to the changed model property, and any other
        /// property name changes nothing here. Every notification is still forwarded to the
        /// download-state button.
        /// </summary>
        internal void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_isDisposed)
            {
                return;
            }

            if (e.PropertyName == nameof(IPublicationModel.CoverUrl))
            {
                LoadCover();
            }

            else if (e.PropertyName == nameof(IPublicationModel.ShowStateInfo))
            {
                UpdateShowStateInfo();
            }
            else if (e.PropertyName == nameof(IPublicationModel.ShowTransparentCover))
            {
                UpdateCoverOpacity();
            }
            else if (e.PropertyName == nameof(IPublicationModel.HasAudioContentDownloaded))
            {
                UpdateHasAudioContentDownloaded();
            }
            else if (e.PropertyName == nameof(IPublicationModel.HasEbookContentDownloaded))
            {
                UpdateHasEbookContentDownloaded();
            }

            _downloadStateButton.PublicationModelPropertyChanged(sender, e);
        }

        /// <summary>
        /// Handles notifications from the publication behind the model. Only ReadingProgress
        /// updates the cover, and all of them reach the download-state button.
        /// </summary>
        internal void OnModelPublicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_isDisposed)
            {
                return;
            }

            if (e.PropertyName == nameof(IPublicationModel.ReadingProgress))
            {
                UpdateReadingProgress();
            }

            _downloadStateButton.PublicationPropertyChanged(sender, e);
        }

        internal void UpdateShowStateInfo()
        {
            // With no model ShowStateInfo reads as false, so the button is Gone.
            _downloadStateButton.Visibility = PublicationModel
                .Map(x => x.ShowStateInfo)
                .ValueOrDefault() ? ViewStates.Visible : ViewStates.Gone;
        }

        private void UpdateCoverOpacity()
        {
            // Example: a transparent cover on a dark theme gets 0.8. The theme is read at update
            // time, so a later theme switch shows only after the next opacity update.
            _coverImage.CoverOpacity = PublicationModel
                .Map(x => x.ShowTransparentCover ?
                    AppTheme.Current.IsLight ?
                    TransparentCoverOpacityLight :
                    TransparentCoverOpacityDark : NormalCoverOpacity)
                .ValueOr(NormalCoverOpacity);
        }

        internal void UpdateHasAudioContentDownloaded()
        {
            // With no model this flag reads as false, as does the ebook flag; reading progress
            // reads as zero.
            _coverImage.IsAudioFormatDownloaded = PublicationModel
                .Map(x => x.HasAudioContentDownloaded)
                .ValueOrDefault();
        }

        internal void UpdateHasEbookContentDownloaded()
        {
            _coverImage.IsEbookFormatDownloaded = PublicationModel
                .Map(x => x.HasEbookContentDownloaded)
                .ValueOrDefault();
        }

        internal void UpdateReadingProgress()
        {
            _coverImage.ReadingProgress = PublicationModel
                .Map(x => x.Publication.ReadingProgress)
                .ValueOrDefault();
        }

        internal void LoadCover()
        {
            // Skips loading when the image is missing or its context is an activity that is
            // finishing or destroyed, since Glide rejects loads for a destroyed activity.
            if (_coverImage == null || 
                (_coverImage.Context is global::Android.App.Activity activity && (activity.IsFinishing || activity.IsDestroyed)))
            {
                return;
            }

            // Keeps the cached parameters only if placeholder, width and height all still match,
            // and otherwise builds new ones. After this statement the option always holds a value.
            _coverViewParameters = _coverViewParameters
                .Where(x => x.PlaceholderDrawableId == PlaceholderDrawableId &&
                            x.Width == CoverWidth &&
                            x.Height == CoverHeight)
                .Or(() =>
                {
                    var requestOptions = new RequestOptions()
                        .Placeholder(PlaceholderDrawableId)
                        .Error(PlaceholderDrawableId);

                    // Without a positive width and height Glide sizes the image itself. Otherwise,
                    // for example, 100 x 150 dp becomes DpToPixels of each, so Glide loads at the
                    // view's pixel size.
                    if (CoverWidth > 0 && CoverHeight > 0)
                    {
                        requestOptions = requestOptions.Override(Context.DpToPixels(CoverWidth),
                            Context.DpToPixels(CoverHeight));
                    }

                    return new CoverViewParameters(CoverWidth,
                        CoverHeight,
                        requestOptions,
                        PlaceholderDrawableId);
                });

            var requestManager = Glide.With(_coverImage);
            // Cannot fail, because the option was filled just above.
            var requestOptions = _coverViewParameters.Map(x => x.RequestOptions).ValueOrFailure();

            // With no model no load starts, and the image keeps whatever it showed before.
            PublicationModel
                .Map(x => x.CoverUrl)
                .MatchSome(coverUrl => { 
                    // A placeholder source loads the local drawable with the same options instead
                    // of a URL.
                    if (coverUrl == Consts.PlaceholderSource)
                    {
                        requestManager.Load(PlaceholderDrawableId).Apply(requestOptions).Into(_coverImage);
                    }
                    else
                    {
                        requestManager.Load(coverUrl).Apply(requestOptions).Into(_coverImage);
                    }
                });
        }

        private void SetCoverMargin(Xamarin.Forms.Thickness coverMargin)
        {
            if (_isDisposed)
            {
                return;
            }

            _coverMargin = coverMargin;

            // The cast expects the image's layout parameters to carry margins. Assigning them back
            // is what makes the view lay out again with the new margins.
            var layoutParameters = (MarginLayoutParams) _coverImage.LayoutParameters;

            layoutParameters.SetMargins(Context.DpToPixels(coverMargin.Left), Context.DpToPixels(coverMargin.Top),
                Context.DpToPixels(coverMargin.Right), Context.DpToPixels(coverMargin.Bottom));
            _coverImage.LayoutParameters = layoutParameters;
        }

        private void SetCoverVerticalOptions(Xamarin.Forms.LayoutOptions coverVerticalOptions)
        {
            if (_isDisposed)
            {
                return;
            }

            _coverVerticalOptions = coverVerticalOptions;

            // The cover image sits in a RelativeLayout, so vertical alignment is expressed as
            // parent rules. The three vertical rules are cleared first so that only the new
            // alignment applies.
            var layoutParameters = (RelativeLayout.LayoutParams) _coverImage.LayoutParameters;

            layoutParameters.RemoveRule(LayoutRules.AlignParentTop);
            layoutParameters.RemoveRule(LayoutRules.AlignParentBottom);
            layoutParameters.RemoveRule(LayoutRules.CenterVertical);

            switch (_coverVerticalOptions.Alignment)
            {
                case Xamarin.Forms.LayoutAlignment.Center:
                    layoutParameters.AddRule(LayoutRules.CenterVertical);
                    break;
                case Xamarin.Forms.LayoutAlignment.End:
                    layoutParameters.AddRule(LayoutRules.AlignParentBottom);
                    break;
                // Fill pins both top and bottom, stretching the image to the parent's height.
                case Xamarin.Forms.LayoutAlignment.Fill:
                    layoutParameters.AddRule(LayoutRules.AlignParentBottom);
                    layoutParameters.AddRule(LayoutRules.AlignParentTop);
                    break;
                case Xamarin.Forms.LayoutAlignment.Start:
                    layoutParameters.AddRule(LayoutRules.AlignParentTop);
                    break;
            }

            _coverImage.LayoutParameters = layoutParameters;
        }

        private void SetCoverWidth(int coverWidth)
        {
            if (_isDisposed)
            {
                return;
            }

            _coverWidth = coverWidth;
            // The minimum width goes on the container, this view and the image alike, so none of
            // them is laid out narrower than the cover.
            var minWidth = Context.DpToPixels(coverWidth);
            _containerView.SetMinimumWidth(minWidth);
            SetMinimumWidth(minWidth);
            _coverImage.SetMinimumWidth(minWidth);
            // The derived height is truncated: a coverWidth of 101 gives (int)151.5, which is 151.
            CoverHeight = (int)(AspectRatioCoverHeight * coverWidth);
        }

        private void SetCoverHeight(int coverHeight)
        {
            if (_isDisposed)
            {
                return;
            }

            _coverHeight = coverHeight;
            // Unlike the width, the minimum height is set on the container and this view but not
            // on the image.
            var minHeight = Context.DpToPixels(coverHeight);
            _containerView.SetMinimumHeight(minHeight);
            SetMinimumHeight(minHeight);
        }

        private void SetPublicationModel(Option<IPublicationModel> publicationModel)
        {
            if (_isDisposed)
            {
                return;
            }

            _publicationModel = publicationModel;
            // The download-state button receives the model even when it is none, while the cover
            // updates below run only for a present model.
            _downloadStateButton.PublicationModel = publicationModel;

            publicationModel.MatchSome(model =>
            {
                // Turns off per-property invalidation so the batch of updates below does not
                // redraw the image once per property. It is turned back on before the cover loads.
                _coverImage.ShouldInvalidateOnPropertyChanged = false;
                UpdateCoverOpacity();
                _coverImage.IsAudioFormatIconVisible = model.ShowAudioFormat;
                _coverImage.IsEbookFormatIconVisible = model.ShowEbookFormat;
                UpdateReadingProgress();
                UpdateShowStateInfo();
                UpdateHasAudioContentDownloaded();
                UpdateHasEbookContentDownloaded();
                _coverImage.ShouldInvalidateOnPropertyChanged = true;

                LoadCover();
            });
        }

        private void SetShowOptions(bool showOptions)
        {
            if (_isDisposed)
            {
                return;
            }

            _showOptions = showOptions;
            // The image's own options flag and the separate options button are kept in step.
            _coverImage.IsOptionsButtonVisible = showOptions;
            _showOptionsButton.MatchSome(view =>
            {
                view.Visibility = showOptions ? ViewStates.Visible : ViewStates.Gone;
            });
        }

        private void SetShowReadProgress(bool showReadProgress)
        {
            if (_isDisposed)
            {
                return;
            }

            _showReadProgress = showReadProgress;
            _coverImage.IsReadingProgressVisible = showReadProgress;
        }

        private void SetStateButtonCommand(ICommand stateButtonCommand)
        {
            if (_isDisposed)
            {
                return;
            }

            _stateButtonCommand = stateButtonCommand;
            _downloadStateButton.Command = stateButtonCommand;
        }
    }
}
