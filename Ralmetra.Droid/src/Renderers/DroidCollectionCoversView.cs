/*
 * Shows a collection as a stack of overlapping book covers, with a thumbs-up button that appears
 * when the collection is selected. Construction inflates a layout and sets up the stack's item
 * callbacks. Each string item in the stack becomes a DroidCoverImage, and Glide loads the cover
 * into it. When layout attributes are given, they supply the cover width, stack height and
 * overlap, converted from dp to pixels; without attributes the view keeps no sizes. The stored
 * width and height later decide each cover's minimum width and the size Glide decodes to.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using Bumptech.Glide;
using Bumptech.Glide.Request;
using Ralmetra.Constants;
using Ralmetra.Controls;
using Ralmetra.Droid.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Theme;
using Optional;
using Optional.Unsafe;
using Xamarin.Forms.Platform.Android;

namespace Ralmetra.Droid.Renderers
{
    public class DroidCollectionCoversView : RelativeLayout
    {
        /// <summary>
        /// Default sizes in dp, used when the layout attributes leave a dimension out.
        /// </summary>
        private const int DefaultWidth = 70;
        private const int DefaultOverlay = 20;
        private const int DefaultHeight = 105;

        /// <summary>
        /// Cover opacity: a selected collection dims its covers, more strongly in the light theme
        /// (0.2) than in the dark theme (0.6).
        /// </summary>
        private const double OpacityForSelectedCoverLight = 0.2;
        private const double OpacityForSelectedCoverDark = 0.6;
        private const double OpacityForNotSelectedCover = 1.0;

        /// <summary>
        /// The root returned by Inflate. The stack and the button are looked up through it.
        /// </summary>
        private global::Android.Views.View _view;
        /// <summary>
        /// Stays 0 until attributes set it. Zero disables the Glide size override in LoadCover.
        /// </summary>
        private int _coverWidthInPx;
        private int _collectionHeightInPx;
        private bool _isSelected;

        public DroidCollectionCoversView(Context context) : base(context)
        {
            // `default` here is an empty Option, so only the layout is inflated and no attribute
            // sizes are read.
            Init(context, default);
        }

        public DroidCollectionCoversView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // A null attribute set becomes None, which skips the attribute parsing.
            Init(context, attrs.SomeNotNull());
        }

        public DroidCollectionCoversView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init(context, attrs.SomeNotNull());
        }

        public DroidCollectionCoversView(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init(context, attrs.SomeNotNull());
        }

        /// <summary>
        /// This constructor does not run Init: it inflates no layout and leaves _view unset.
        /// </summary>
        protected DroidCollectionCoversView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Each access calls FindViewById again, so it works only after Init has inflated the
        /// layout.
        /// </summary>
        public DroidRelativeItemsStack RelativeItemsStack => _view.FindViewById<DroidRelativeItemsStack>(Resource.Id.idStackContainer);

        public DroidRoundedButton SelectButton => _view.FindViewById<DroidRoundedButton>(Resource.Id.idSelectButton);

        private void Init(Context context, Option<IAttributeSet> attributes)
        {
            // Must run first: the attribute handling below writes to RelativeItemsStack, which
            // exists only after inflation.
            Init();

            attributes.MatchSome(attrs =>
            {
                var typedArray = context.GetTypedArray(attrs, Resource.Styleable.DroidCollectionCoversView);
                // When no typed array is available, the view keeps its inflated defaults.
                if (typedArray is null)
                {
                    return;
                }

                try
                {
                    // Fallback values in pixels for the current screen density, used when an
                    // attribute is absent.
                    var defaultWidthInPx = context.DpToPixels(DefaultWidth);
                    var defaultOverlayInPx = context.DpToPixels(DefaultOverlay);
                    var defaultHeightInPx = context.DpToPixels(DefaultHeight);

                    // GetDimensionPixelSize returns the given default when the attribute is not
                    // set in the layout.
                    var coverWidthInPx = typedArray.GetDimensionPixelSize(Resource.Styleable.DroidCollectionCoversView_collectionWidth, defaultWidthInPx);
                    SetCollectionWidthInPx(coverWidthInPx);

                    var collectionHeightInPx = typedArray.GetDimensionPixelSize(Resource.Styleable.DroidCollectionCoversView_collectionHeight, defaultHeightInPx);
                    SetCollectionHeightInPx(collectionHeightInPx);

                    var overlayInPx = typedArray.GetDimensionPixelSize(Resource.Styleable.DroidCollectionCoversView_collectionOverlay, defaultOverlayInPx);
                    RelativeItemsStack.SetItemOverlayInPx(overlayInPx);
                }
                catch (Exception exception)
                {
                    // A failure is only written to the console. Any sizes already applied before
                    // the failing step stay in place.
                    Console.WriteLine(exception);
                }
                finally
                {
                    // Recycled in finally so the typed array is released on the error path as
                    // well; it must not be used afterwards.
                    typedArray.Recycle();
                }
            });
        }

        public IChildrenAnimator ChildrenAnimator
        {
            get => RelativeItemsStack.ChildrenAnimator;
            set => RelativeItemsStack.ChildrenAnimator = value;
        }

        private void SetCollectionWidthInPx(int coverWidthInPx)
        {
            // Also read by each cover update (minimum width) and by LoadCover (decode size).
            _coverWidthInPx = coverWidthInPx;
            RelativeItemsStack.SetItemWidthInPx(coverWidthInPx);
        }

        private void SetCollectionHeightInPx(int collectionHeightInPx)
        {
            _collectionHeightInPx = collectionHeightInPx;
            // Sets both the minimum height and the layout height, so the stack is exactly this
            // tall.
            RelativeItemsStack.SetMinimumHeight(collectionHeightInPx);

            // The parameters are assigned back so Android applies the new height and lays the view
            // out again.
            var layoutParams = RelativeItemsStack.LayoutParameters;
            layoutParams.Height = collectionHeightInPx;
            RelativeItemsStack.LayoutParameters = layoutParams;
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                // Refreshes the stack so ItemViewUpdate re-runs and CoverOpacity picks up the new
                // selection state.
                SelectButton.Visibility = IsSelected ? ViewStates.Visible : ViewStates.Gone;
                RelativeItemsStack.RequestUpdate();
            }
        }

        private void Init()
        {
            // Inflate attaches the layout to this view and returns this view as the root.
            _view = Inflate(Context, Resource.Layout.control_collection_covers_list, this);

            // The theme is read only once, here; a later theme change does not swap the
            // placeholder.
            RelativeItemsStack.EmptyPlaceholder = AppTheme.Current.IsLight ? Resource.Drawable.placeholder_cover : Resource.Drawable.placeholder_darkTheme;
            RelativeItemsStack.ItemViewCreate = item =>
            {
                // Only string items (cover URLs) are supported; any other item type throws.
                if (item is string _)
                {
                    return new DroidCoverImage(_view.Context);
                }

                throw new ArgumentOutOfRangeException(nameof(item));
            };
            RelativeItemsStack.ItemViewUpdate = (item, view) =>
            {
                if (view is DroidCoverImage droidView)
                {
                    // Views or items of other types are left untouched.
                    if (item is string coverUrl)
                    {
                        // Invalidation on property change is switched off while opacity and width
                        // change, and switched back on before the image load starts.
                        droidView.ShouldInvalidateOnPropertyChanged = false;
                        droidView.CoverOpacity = CoverOpacity(IsSelected);
                        droidView.SetMinimumWidth(_coverWidthInPx);
                        droidView.ShouldInvalidateOnPropertyChanged = true;
                        LoadCover(droidView, coverUrl);
                    }
                }
            };

            // Border and background use the same theme color.
            SelectButton.BorderColor = SelectButton.BackgroundColor = AppTheme.Current.RoundedButtonBackground.ToFormsColor();
            var selectedImage = ContextCompat.GetDrawable(Context, Resource.Drawable.ic_thumb_up);
            SelectButton.SetCompoundDrawablesWithIntrinsicBounds(null, selectedImage, null, null);
            SelectButton.Visibility = IsSelected ? ViewStates.Visible : ViewStates.Gone;
            // The button is only an indicator; it takes no clicks of its own.
            SelectButton.Clickable = false;
        }

        private double CoverOpacity(bool isSelected)
        {
            // For example: selected in the light theme gives 0.2, selected in the dark theme gives
            // 0.6, and not selected always gives 1.0.
            if (!isSelected) return OpacityForNotSelectedCover;
            return AppTheme.Current.IsLight ? OpacityForSelectedCoverLight : OpacityForSelectedCoverDark;
        }

        internal void LoadCover(DroidCoverImage coverImage, string coverUrl)
        {
            if (coverImage.Context is Activity activity)
            {
                // Glide refuses to start a load for a destroyed activity, so the load is skipped
                // once the activity is finishing or destroyed.
                if (activity.IsFinishing || activity.IsDestroyed) return;
            }

            // The same local drawable is shown while loading and when loading fails.
            var requestOptions = new RequestOptions()
                .Placeholder(Resource.Drawable.books)
                .Error(Resource.Drawable.books);

            // The override is applied only when both sizes are known. With the default constructor
            // both are 0, so Glide sizes the image itself.
            if (_coverWidthInPx > 0 && _collectionHeightInPx > 0)
            {
                requestOptions.Override(_coverWidthInPx, _collectionHeightInPx);
            }

            var requestManager = Glide.With(coverImage);

            // This constant marks an item that has no real URL; it loads the local drawable
            // instead of a network image.
            if (coverUrl == Consts.PlaceholderSource)
            {
                requestManager.Load(Resource.Drawable.books).Apply(requestOptions).Into(coverImage);
            }
            else
            {
                requestManager.Load(coverUrl).Apply(requestOptions).Into(coverImage);
            }
        }
    }
}
