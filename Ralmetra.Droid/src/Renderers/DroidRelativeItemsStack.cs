/*
 * Stacks a collection of item views at the bottom centre of a RelativeLayout so that they overlap,
 * fanning two or three of them sideways by the overlay width. Each ItemsSource assignment rebuilds
 * all children through ItemViewCreate and ItemViewUpdate. When the source yields no items it shows
 * the EmptyPlaceholder drawable via Glide. It also sets the minimum width to one item plus one
 * overlay for each extra item. An optional children animator can collapse the fan to the centre
 * and then animate it back out, and RequestUpdate reapplies ItemViewUpdate to the existing
 * children without recreating them.
 */
namespace Ralmetra.Droid.Renderers
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using global::Android.Animation;
    using global::Android.App;
    using global::Android.Content;
    using global::Android.OS;
    using global::Android.Runtime;
    using global::Android.Util;
    using global::Android.Views;
    using global::Android.Views.Animations;
    using global::Android.Widget;
    using Bumptech.Glide;
    using Bumptech.Glide.Request;
    using Ralmetra.Controls;
    using Ralmetra.Core.Utils.Client;
    using Ralmetra.Core.Utils.Client.Extensions;
    using Optional;

    public class DroidRelativeItemsStack : RelativeLayout
    {
        /// <summary>
        /// Duration in milliseconds of each translation animation.
        /// </summary>
        private const int AnimationDuration = 250;
        private const int AnimationChildCountTwo = 2;
        private const int AnimationChildCountThree = 3;

        /// <summary>
        /// Subscriptions to the current animator's streams; cleared whenever ChildrenAnimator
        /// changes.
        /// </summary>
        private readonly CompositeDisposable _animatorSubscriptions = new CompositeDisposable();
        private int _itemWidthInPx;
        /// <summary>
        /// Horizontal offset in pixels between neighbouring items; zero leaves all items exactly on
        /// top of each other.
        /// </summary>
        private int _itemOverlayInPx;
        private IEnumerable _itemsSource;
        private IChildrenAnimator _childrenAnimator;

        public DroidRelativeItemsStack(Context context) : base(context)
        {
        }

        public DroidRelativeItemsStack(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public DroidRelativeItemsStack(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs,
            defStyleAttr)
        {
        }

        public DroidRelativeItemsStack(Context context,
            IAttributeSet attrs,
            int defStyleAttr,
            int defStyleRes) : base(context, attrs,
            defStyleAttr, defStyleRes)
        {
        }

        protected DroidRelativeItemsStack(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference,
            transfer)
        {
        }

        /// <summary>
        /// Assigning the source rebuilds all child views, even when the same collection is assigned
        /// again.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get => _itemsSource;
            set
            {
                _itemsSource = value;
                UpdateItems();
            }
        }

        public void SetItemWidthInPx(int width)
        {
            _itemWidthInPx = width;
            UpdateWidth();
        }

        public void SetItemOverlayInPx(int overlayWidth)
        {
            _itemOverlayInPx = overlayWidth;
            UpdateWidth();
        }

        /// <summary>
        /// Drawable resource id shown when the source yields no items; zero or less shows nothing.
        /// </summary>
        public int EmptyPlaceholder { get; set; }

        public Func<object, View> ItemViewCreate { get; set; }

        public Action<object, View> ItemViewUpdate { get; set; }

        public IChildrenAnimator ChildrenAnimator
        {
            get => _childrenAnimator;
            set
            {
                _childrenAnimator = value;
                UpdateChildrenAnimator();
            }
        }

        /// <summary>
        /// Pairs items and children by index, so it relies on the children having been built from
        /// this same source in the same order.
        /// </summary>
        public void RequestUpdate()
        {
            if (ItemsSource == null)
            {
                return;
            }

            var i = 0;
            foreach (var item in ItemsSource)
            {
                ItemViewUpdate?.Invoke(item, GetChildAt(i));
                i += 1;
            }
        }

        private void UpdateChildrenAnimator()
        {
            // Dropping the old subscriptions first means a replaced animator no longer drives this
            // view, and a null animator leaves none.
            _animatorSubscriptions.Clear();
            _childrenAnimator.SomeNotNull().MatchSome(animator =>
            {
                animator.PrepareForAnimationStream.RunInUIObserveOnUI()
                    .Subscribe(_ => { PrepareViewForAnimation(); })
                    .DisposeWith(_animatorSubscriptions);

                animator.AnimateRequestStream.RunInUIObserveOnUI().Subscribe(_ => { AnimateChildren(); })
                    .DisposeWith(_animatorSubscriptions);
            });
        }

        private void PrepareViewForAnimation()
        {
            // With no overlay there is no spread to undo.
            if (_itemOverlayInPx == 0)
            {
                return;
            }

            // With two children both return to the centre. With three, the outer two return and
            // the middle one, which is never offset, stays put.
            if (ChildCount == AnimationChildCountTwo)
            {
                GetChildAt(0).TranslationX = 0;
                GetChildAt(1).TranslationX = 0;
                return;
            }

            if (ChildCount == AnimationChildCountThree)
            {
                GetChildAt(0).TranslationX = 0;
                GetChildAt(2).TranslationX = 0;
            }
        }

        private void AnimateViewXTranslation(View view, float tx)
        {
            // Animates from the current translation to tx, so after PrepareViewForAnimation the
            // items slide out from the centre.
            var animator = ObjectAnimator.OfFloat(view, "translationX", tx);
            animator.SetDuration(AnimationDuration);
            animator.SetInterpolator(new AccelerateDecelerateInterpolator());
            animator.Start();
        }

        /// <summary>
        /// The targets match the resting offsets set by UpdateItems. For example, a 20 px overlay
        /// moves two items to -10 and +10, or the outer two of three items to -20 and +20. Other
        /// child counts are not animated.
        /// </summary>
        private void AnimateChildren()
        {
            if (ChildCount == AnimationChildCountTwo)
            {
                AnimateViewXTranslation(GetChildAt(0), -_itemOverlayInPx / 2F);
                AnimateViewXTranslation(GetChildAt(1), _itemOverlayInPx / 2F);
            }
            else if (ChildCount == AnimationChildCountThree)
            {
                AnimateViewXTranslation(GetChildAt(0), -_itemOverlayInPx);
                AnimateViewXTranslation(GetChildAt(2), _itemOverlayInPx);
            }
        }

        private void UpdateItems()
        {
            // A finishing or destroyed activity gets no rebuild, which also keeps Glide from
            // loading into it; the old children stay in place.
            if (Context is Activity activity)
            {
                if (activity.IsFinishing || activity.IsDestroyed)
                {
                    return;
                }
            }

            RemoveAllViews();
            if (ItemsSource == null)
            {
                return;
            }

            UpdateWidth();

            foreach (var item in ItemsSource)
            {
                // Each item gets a fresh view with a generated id, filled by ItemViewUpdate before
                // it is added.
                var child = ItemViewCreate(item);
                child.Id = GenerateViewId();

                ItemViewUpdate(item, child);

                AddView(child);

                // The rules are added after AddView, once the view's layout parameters are
                // RelativeLayout ones. Every item sits at the bottom centre, so only TranslationX
                // separates them.
                var layoutParameters = (LayoutParams) child.LayoutParameters;
                layoutParameters.AddRule(LayoutRules.AlignParentBottom);
                layoutParameters.AddRule(LayoutRules.CenterHorizontal);
                child.LayoutParameters = layoutParameters;
            }

            // The placeholder is a single child that replaces an empty list, so no fan offsets
            // apply to it.
            if (ChildCount == 0 && EmptyPlaceholder > 0)
            {
                var imageView = new DroidCoverImage(Context)
                {
                    Id = GenerateViewId(),
                };

                AddView(imageView);

                var layoutParameters = (LayoutParams) imageView.LayoutParameters;
                layoutParameters.AddRule(LayoutRules.AlignParentBottom);
                layoutParameters.AddRule(LayoutRules.CenterHorizontal);
                imageView.LayoutParameters = layoutParameters;

                var requestOptions = new RequestOptions();

                // Sizes the placeholder to the item width and this view's minimum height when both
                // are known.
                if (_itemWidthInPx > 0 && MinimumHeight > 0)
                {
                    requestOptions.Override(_itemWidthInPx, MinimumHeight);
                }

                Glide
                    .With(imageView)
                    .Load(EmptyPlaceholder)
                    .Apply(requestOptions)
                    .Into(imageView);
            }

            // Resting offsets: with two children each moves half the overlay outward. With three,
            // the outer two move a full overlay and the middle one stays centred.
            if (ChildCount == 2)
            {
                GetChildAt(0).TranslationX = -_itemOverlayInPx / 2F;
                GetChildAt(1).TranslationX = _itemOverlayInPx / 2F;
            }
            else if (ChildCount == 3)
            {
                GetChildAt(0).TranslationX = -_itemOverlayInPx;
                GetChildAt(2).TranslationX = _itemOverlayInPx;
            }
        }

        private void UpdateWidth()
        {
            if (ItemsSource == null)
            {
                return;
            }

            // Only a source typed as IEnumerable<object> is counted. A list of value types, for
            // instance, leaves the minimum width as it was.
            if (ItemsSource is IEnumerable<object> items)
            {
                var itemsCount = items.Count();
                var width = _itemWidthInPx;
                if (itemsCount > 0)
                {
                    // Example: items of 100 px with a 20 px overlay; three items need 100 + 2 * 20
                    // = 140 px, and zero items need just 100.
                    width += (itemsCount - 1) * _itemOverlayInPx;
                }

                SetMinimumWidth(width);
            }
        }
    }
}
