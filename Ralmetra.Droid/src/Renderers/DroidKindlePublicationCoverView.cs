/*
 * Shows a Kindle publication cover by inflating a layout that holds a DroidKindleCoverImage and a
 * DroidKindleStateButton, loading the cover with Glide, and keeping opacity, state-button
 * visibility and layout in step with an IKindlePublicationModel. SetPublicationModel passes the
 * model to both children and applies everything at once. After that, OnModelPropertyChanged
 * refreshes only the part whose property changed and forwards every event to the state button.
 * Cover size is given in dp through SetCoverWidth, which also fixes the height, and Glide options
 * built for one size are cached until the size changes. After disposal each public entry point
 * returns without touching the views.
 */
using System;
using System.Reactive.Disposables;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Request;
using Bumptech.Glide.Request.Target;
using Ralmetra.Constants;
using Ralmetra.Controls.Effects;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Extensions;
using Ralmetra.Droid.Renderers.CoverView;
using Ralmetra.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Shelf.Kindle.Publication;
using Ralmetra.Theme;
using Optional;
using Optional.Linq;
using Optional.Unsafe;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers
{
    public class DroidKindlePublicationCoverView : FrameLayout
    {
        private const int PlaceholderDrawableId = Resource.Drawable.placeholder_cover;
        /// <summary>
        /// Height is width times 1.5, so a 100 dp wide cover is 150 dp tall.
        /// </summary>
        private const double AspectRatioCoverHeight = 1.5;
        private const double DefaultCoverOpacity = 1.0;
        /// <summary>
        /// A transparent cover gets 0.8 opacity on the dark theme and 0.4 on the light theme;
        /// otherwise it is fully opaque.
        /// </summary>
        private const double TransparentCoverOpacityDark = 0.8;
        private const double TransparentCoverOpacityLight = 0.4;
        /// <summary>
        /// Last alignment passed to SetCoverVerticalOptions; it reaches the layout only when that
        /// method runs.
        /// </summary>
        private Xamarin.Forms.LayoutOptions _coverVerticalOptions = LayoutOptions.End;

        private ViewGroup _containerView;
        private DroidKindleCoverImage _coverImage;
        private DroidKindleStateButton _stateButton;
        /// <summary>
        /// Cached Glide options together with the width and height they were built for; None until
        /// the first cover load.
        /// </summary>
        private Option<CoverViewParameters> _coverViewParameters;
        private Option<IKindlePublicationModel> _publicationModel;
        /// <summary>
        /// Cover size in dp, zero until SetCoverWidth runs; used for minimum view sizes and for the
        /// Glide size override.
        /// </summary>
        private int _coverWidth;
        private int _coverHeight;
        private bool _isDisposed;

        public DroidKindlePublicationCoverView(Context context) : base(context)
        {
            Init();
        }

        public DroidKindlePublicationCoverView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public DroidKindlePublicationCoverView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context,
            attrs, defStyleAttr)
        {
            Init();
        }

        public DroidKindlePublicationCoverView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs,
                defStyleAttr, defStyleRes)
        {
            Init();
        }

        protected DroidKindlePublicationCoverView(IntPtr javaReference, JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
            Init();
        }

        private void Init()
        {
            // Inflates with this view as parent; ValueOrFailure below throws if either child id is
            // missing, so the layout resource and these lookups must stay in step.
            _containerView = (ViewGroup)Inflate(Context, Resource.Layout.KindlePublicationCoverView, this);
            _coverImage = _containerView.SomeNotNull()
                .FlatMap(v => v.FindViewById<DroidKindleCoverImage>(Resource.Id.coverImage).SomeNotNull())
                .ValueOrFailure();
            _stateButton = _containerView.SomeNotNull()
                .FlatMap(v => v.FindViewById<DroidKindleStateButton>(Resource.Id.stateButton).SomeNotNull())
                .ValueOrFailure();
            // This id is replaced once a model is bound, because the state button sets its own id
            // for each state.
            _stateButton.Id = UiId.KindlePublicationDownloadStateButton.ToAndroid();
        }

        protected override void Dispose(bool disposing)
        {
            // The flag makes repeat disposal a no-op and is what every public setter checks before
            // touching the child views.
            if (!_isDisposed && disposing)
            {
                _isDisposed = true;
                _publicationModel = Option.None<IKindlePublicationModel>();
                _coverViewParameters.MatchSome(x =>
                {
                    // Releases the cached Glide request options before the cache is dropped.
                    x.RequestOptions.Dispose();
                });
                _coverViewParameters = Option.None<CoverViewParameters>();
            }

            base.Dispose(disposing);
        }

        internal void OnModelPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (_isDisposed)
            {
                return;
            }

            switch (e.PropertyName)
            {
                case nameof(IKindlePublicationModel.CoverUrl):
                    LoadCover();
                    break;
                case nameof(IKindlePublicationModel.ShowStateInfo):
                    UpdateShowStateInfo();
                    break;
                case nameof(IKindlePublicationModel.ShowTransparentCover):
                    UpdateCoverOpacity();
                    break;
            }

            // Forwarded whether or not this view handled the property, since the state button
            // reacts to HasError and State itself.
            _stateButton.PublicationModelPropertyChanged(e);
        }

        private void LoadCover()
        {
            // Skips the load when the image's context is an activity that is finishing or
            // destroyed, because Glide rejects loads for a destroyed activity.
            if (_coverImage.Context is global::Android.App.Activity activity &&
                (activity.IsFinishing || activity.IsDestroyed))
            {
                return;
            }

            // Keeps the cached parameters only if they match the current size and otherwise builds
            // new ones; options made for 100 x 150 are replaced after SetCoverWidth(120) changes
            // the size to 120 x 180.
            _coverViewParameters = _coverViewParameters
                .Where(x => !ShouldCreateCoverViewParameters(x))
                .Or(CreateCoverViewParameters);


            // Without a model nothing is loaded.
            _publicationModel.Map(x => x.CoverUrl)
                .MatchSome(coverUrl =>
                {
                    _coverViewParameters
                        .MatchSome(parameters => { LoadImage(parameters.RequestOptions, coverUrl); });
                });
        }

        private bool ShouldCreateCoverViewParameters(CoverViewParameters coverViewParameters)
        {
            return coverViewParameters.Width != _coverWidth ||
                   coverViewParameters.Height != _coverHeight;
        }

        private CoverViewParameters CreateCoverViewParameters()
        {
            var requestOptions = new RequestOptions()
                .Placeholder(PlaceholderDrawableId)
                .Error(PlaceholderDrawableId);

            // The pixel override is applied only when both sizes are positive; before
            // SetCoverWidth runs, Glide picks the target size itself.
            if (_coverWidth > 0 && _coverHeight > 0)
            {
                requestOptions = requestOptions.Override(
                    Context.DpToPixels(_coverWidth),
                    Context.DpToPixels(_coverHeight));
            }

            // The placeholder also serves as the error image, so a failed load shows the
            // placeholder cover.
            return new CoverViewParameters(
                _coverWidth,
                _coverHeight,
                requestOptions,
                PlaceholderDrawableId);
        }

        private void LoadImage(RequestOptions requestOptions, string coverUrl)
        {
            var requestManager = Glide.With(_coverImage);
            // The placeholder marker loads the local drawable instead of being treated as an image
            // address.
            if (coverUrl == Consts.PlaceholderSource)
            {
                requestManager.Load(PlaceholderDrawableId).Apply(requestOptions).Into(_coverImage);
            }
            else
            {
                requestManager.Load(coverUrl).Apply(requestOptions).Into(_coverImage);
            }
        }
        public void SetCoverMargin(Xamarin.Forms.Thickness coverMargin)
        {
            if (_isDisposed)
            {
                return;
            }

            (_coverImage.LayoutParameters as ViewGroup.MarginLayoutParams).SomeNotNull()
                .MatchSome(layoutParams =>
                {
                    // Reached only when the image's layout params support margins; each dp side is
                    // converted to pixels, and reassigning LayoutParameters makes Android lay the
                    // image out again.
                    layoutParams.SetMargins(Context.DpToPixels(coverMargin.Left),
                        Context.DpToPixels(coverMargin.Top),
                        Context.DpToPixels(coverMargin.Right), Context.DpToPixels(coverMargin.Bottom));
                    _coverImage.LayoutParameters = layoutParams;
                });
        }

        public void SetCoverVerticalOptions(Xamarin.Forms.LayoutOptions coverVerticalOptions)
        {
            if (_isDisposed)
            {
                return;
            }

            // Stored before the layout-params check, so the value is kept even if the image's
            // params are not RelativeLayout ones.
            _coverVerticalOptions = coverVerticalOptions;

            (_coverImage.LayoutParameters as global::Android.Widget.RelativeLayout.LayoutParams).SomeNotNull()
                .MatchSome(layoutParams =>
                {
                    // Old rules are cleared first, so switching from Fill to Center does not leave
                    // the top and bottom anchors in place.
                    RemoveAllCoverLayoutRules(layoutParams);
                    ApplyCoverLayoutRules(layoutParams, _coverVerticalOptions.Alignment);
                    _coverImage.LayoutParameters = layoutParams;
                });
        }

        private static void RemoveAllCoverLayoutRules(global::Android.Widget.RelativeLayout.LayoutParams layoutParams)
        {
            layoutParams.RemoveRule(LayoutRules.AlignParentTop);
            layoutParams.RemoveRule(LayoutRules.AlignParentBottom);
            layoutParams.RemoveRule(LayoutRules.CenterVertical);
        }

        private void ApplyCoverLayoutRules(global::Android.Widget.RelativeLayout.LayoutParams layoutParams,
            Xamarin.Forms.LayoutAlignment layoutAlignment)
        {
            switch (layoutAlignment)
            {
                case LayoutAlignment.Center:
                    layoutParams.AddRule(LayoutRules.CenterVertical);
                    break;
                case LayoutAlignment.End:
                    layoutParams.AddRule(LayoutRules.AlignParentBottom);
                    break;
                // Anchoring both parent edges stretches the image over the full height.
                case LayoutAlignment.Fill:
                    layoutParams.AddRule(LayoutRules.AlignParentBottom);
                    layoutParams.AddRule(LayoutRules.AlignParentTop);
                    break;
                case LayoutAlignment.Start:
                    layoutParams.AddRule(LayoutRules.AlignParentTop);
                    break;
                default:
                    // An unsupported alignment is only logged, leaving no vertical rule after the
                    // removal above.
                    this.LogDebug("ApplyCoverLayoutRules layoutAlignment value not supported");
                    break;
            }
        }

        public void SetCoverWidth(int coverWidth)
        {
            if (_isDisposed)
            {
                return;
            }

            // Stores the width for the next cover load; the cover is not reloaded here, so a new
            // size takes effect the next time LoadCover runs.
            _coverWidth = coverWidth;
            var width = Context.DpToPixels(coverWidth);
            _containerView.SetMinimumWidth(width);
            SetMinimumWidth(width);
            _coverImage.SetMinimumWidth(width);

            // The height is truncated to int, so a 75 dp width gives 112 dp rather than 112.5.
            SetCoverHeight((int)(AspectRatioCoverHeight * coverWidth));
        }

        /// <summary>
        /// Sets minimum heights only on this view and its container, not on the image.
        /// </summary>
        private void SetCoverHeight(int coverHeight)
        {
            if (_isDisposed)
            {
                return;
            }

            _coverHeight = coverHeight;
            var height = Context.DpToPixels(coverHeight);
            _containerView.SetMinimumHeight(height);
            SetMinimumHeight(height);
        }

        public void SetPublicationModel(Option<IKindlePublicationModel> publicationModel)
        {
            if (_isDisposed)
            {
                return;
            }

            // Stored before the updates below because UpdateCoverOpacity, UpdateShowStateInfo and
            // LoadCover all read this field.
            _publicationModel = publicationModel;
            _stateButton.SetPublicationModel(publicationModel);

            // With None, the field and the state button are cleared, but the current cover,
            // opacity and button visibility stay as they are.
            publicationModel.MatchSome(model =>
            {
                _coverImage.SetDevicePublicationStatus(model.Publication.DeviceStatus);
                UpdateCoverOpacity();
                UpdateShowStateInfo();
                LoadCover();
            });
        }

        public void SetStateButtonCommand(System.Windows.Input.ICommand stateButtonCommand)
        {
            if (_isDisposed)
            {
                return;
            }

            _stateButton.Command = stateButtonCommand;
        }

        private void UpdateShowStateInfo()
        {
            var showStateInfo =
                _publicationModel.Map(x => x.ShowStateInfo).ValueOrDefault();
            // Gone rather than Invisible, so the hidden button takes no space; without a model the
            // button is hidden.
            _stateButton.Visibility = showStateInfo ? ViewStates.Visible : ViewStates.Gone;
        }

        private void UpdateCoverOpacity()
        {
            // A transparent cover gets 0.4 on the light theme and 0.8 on the dark one; a model
            // without the flag, or no model at all, gets 1.0.
            var opacity = _publicationModel
                .Map(model => model.ShowTransparentCover
                    ? AppTheme.Current.IsLight ? TransparentCoverOpacityLight : TransparentCoverOpacityDark
                    : DefaultCoverOpacity)
                .ValueOr(DefaultCoverOpacity);
            _coverImage.SetCoverOpacity(opacity);
        }
    }
}
