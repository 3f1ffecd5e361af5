/*
 * An Android ImageView that also acts as its own Xamarin.Forms renderer for FastImage elements.
 * SetElement binds a typed element, moves the PropertyChanged subscription from any previous
 * element to the new one, creates a VisualElementTracker once, and then runs OnElementChanged.
 * OnElementChanged pushes the image, aspect, background and padding onto the view and raises
 * ElementChanged. Later property changes are sent by name to the matching update method and then
 * passed on through ElementPropertyChanged. Each update method does nothing after disposal or
 * before an element is bound.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Ralmetra.Controls;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Droid.Extensions;
using Optional;
using Optional.Unsafe;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using FastImage = Ralmetra.Controls.FastImage;
using Image = Microsoft.Maui.Controls.Image;
using VisualElement = Microsoft.Maui.Controls.VisualElement;

namespace Ralmetra.Droid.Renderers
{
    public abstract class BaseFastImageRenderer<TElement> : ImageView, IVisualElementRenderer, IRegisterable
        where TElement : FastImage
    {
        #region Constructors

        protected BaseFastImageRenderer(Context context) : base(context)
        {
        }

        protected BaseFastImageRenderer(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// None until SetElement succeeds. The update methods read the element only through this
        /// handle, so before binding they do nothing.
        /// </summary>
        protected Option<TElement> ElementHandle { get; private set; }

        #endregion

        private bool _isDisposed;
        /// <summary>
        /// When true, the next Invalidate call is swallowed and the flag is cleared, so only one
        /// redraw request is dropped.
        /// </summary>
        private bool _skipInvalidate;
        protected ImageView Control => this;
        /// <summary>
        /// Holds the view's own LabelFor, captured on the first SetLabelFor call, so that a later
        /// null id can restore it.
        /// </summary>
        private int? _defaultLabelFor;
        /// <summary>
        /// Created on the first SetElement and kept when the element is swapped. Dispose sets it
        /// back to None.
        /// </summary>
        private Option<VisualElementTracker> _visualElementTracker;

        /// <summary>
        /// After disposal this returns an empty request. Otherwise it measures with the given
        /// Android measure specs and reports the measured size, with a zero minimum from
        /// MinimumSize.
        /// </summary>
        SizeRequest IVisualElementRenderer.GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            if (_isDisposed)
            {
                return new SizeRequest();
            }

            Measure(widthConstraint, heightConstraint);
            return new SizeRequest(new Size(MeasuredWidth, MeasuredHeight), MinimumSize());
        }

        void IVisualElementRenderer.SetElement(VisualElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            var oldElement = ElementHandle;
            // If the cast fails, the method throws before any subscription changes, so the
            // previously bound element stays bound and subscribed.
            var newElement = element as TElement;
            if (newElement != null)
                ElementHandle = newElement.Some();
            else
                throw new ArgumentException($"Element is not of type {typeof(TElement)}", nameof(element));

            // Unsubscribing the old element first stops a swapped-out element from still driving
            // updates on this view.
            oldElement.MatchSome(x => { x.PropertyChanged -= OnElementPropertyChanged; });
            element.PropertyChanged += OnElementPropertyChanged;

            _visualElementTracker.MatchNone(() =>
            {
                _visualElementTracker = new VisualElementTracker(this).Some();
            });

            // OldElement is null on the first binding, because the old handle was None.
            OnElementChanged(new ElementChangedEventArgs<Image>(oldElement.ValueOrDefault() as Image, newElement));
        }

        void IVisualElementRenderer.SetLabelFor(int? id)
        {
            if (_defaultLabelFor == null)
            {
                _defaultLabelFor = LabelFor;
            }

            // The captured default comes from LabelFor, which is an int, so after the first call
            // the fallback for a null id always has a value.
            LabelFor = (int) (id ?? _defaultLabelFor);
        }

        void IVisualElementRenderer.UpdateLayout()
        {
            _visualElementTracker.MatchSome(x => { x.UpdateLayout(); });
        }

        VisualElement IVisualElementRenderer.Element => ElementHandle.ValueOrDefault();

        VisualElementTracker IVisualElementRenderer.Tracker => _visualElementTracker.ValueOrDefault();

        global::Android.Views.View IVisualElementRenderer.View => this;

        ViewGroup IVisualElementRenderer.ViewGroup => null;

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        /// <summary>
        /// Teardown runs once, and only for managed disposal. The flag is set first, so any update
        /// method reached during or after teardown returns early.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_isDisposed && disposing)
            {
                _isDisposed = true;
                _visualElementTracker.MatchSome(x => { x.Dispose(); });
                _visualElementTracker = Option.None<VisualElementTracker>();
                ElementHandle.MatchSome(x =>
                {
                    x.PropertyChanged -= OnElementPropertyChanged;
                    this.LogDebug($"{nameof(Dispose)} element source {x.Source}");
                });
            }

            base.Dispose(disposing);
        }

        public event EventHandler<PropertyChangedEventArgs> ElementPropertyChanged;

        /// <summary>Request a redraw of the entire View.</summary>
        public override void Invalidate()
        {
            if (_skipInvalidate)
            {
                _skipInvalidate = false;
                return;
            }

            base.Invalidate();
        }

        /// <summary>
        /// Applies every element-driven property in a fixed order. It also gives the view an id
        /// before subscribers hear of the change.
        /// </summary>
        protected virtual void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            UpdateImage();
            UpdateAspect();
            UpdateBackgroundResource();
            UpdatePadding();
            this.EnsureId();
            ElementChanged?.Invoke(this, new VisualElementChangedEventArgs(e.OldElement, e.NewElement));
        }

        /// <summary>
        /// Names with no matching case still reach the passed-on event. Subscribers see a change
        /// only after any matching update has been applied.
        /// </summary>
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(FastImage.Source):
                    UpdateImage();
                    break;
                case nameof(FastImage.Aspect):
                    UpdateAspect();
                    break;
                case nameof(FastImage.BackgroundResource):
                    UpdateBackgroundResource();
                    break;
                case nameof(FastImage.Padding):
                    UpdatePadding();
                    break;
            }

            ElementPropertyChanged?.Invoke(this, e);
        }

        protected void UpdatePadding()
        {
            if (_isDisposed)
            {
                return;
            }

            ElementHandle.MatchSome(element =>
            {
                Control.SetPadding(element.Padding.ToAndroid(Context));
            });
        }

        protected void UpdateBackgroundResource()
        {
            if (_isDisposed)
            {
                return;
            }

            ElementHandle.MatchSome(element =>
            {
                // A null or empty resource name leaves the current background in place rather than
                // clearing it.
                if (string.IsNullOrEmpty(element.BackgroundResource))
                {
                    return;
                }

                // A lookup that yields null also keeps the existing background.
                ResourceManager.GetDrawable(Context, element.BackgroundResource)
                    .SomeNotNull()
                    .MatchSome(x => { Background = x; });
            });
        }

        protected virtual void UpdateAspect()
        {
            if (_isDisposed)
            {
                return;
            }

            ElementHandle.MatchSome(element =>
            {
                var currentScaleType = element.Aspect.ToScaleType();
                SetScaleType(currentScaleType);
            });
        }

        protected virtual void UpdateImage()
        {
            if (_isDisposed)
            {
                return;
            }

            ElementHandle.MatchSome(element =>
            {
                // Blocks the calling thread until the Glide load task completes, so both binding
                // and Source changes finish loading before returning.
                this.LoadViaGlide(element).GetAwaiter().GetResult();
            });
        }

        /// <summary>
        /// Always a zero size, so GetDesiredSize reports no minimum.
        /// </summary>
        private Size MinimumSize()
        {
            return new Size();
        }
    }
}
