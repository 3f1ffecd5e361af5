/*
 * An ImageButton with a rounded, bordered background and a horizontal progress bar that fills from
 * the left behind its image. Init sets a 0..100 range and a StateListDrawable background.
 * InitAttributes reads the border, radius and color attributes, fills that list and builds the
 * progress drawable. OnDraw paints the bar for progress strictly inside the range before drawing
 * the image, and SavedState carries the progress across instance-state saves.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Android.Support.V4.Content;
using System;
using Color = global::Android.Graphics.Color;

namespace Ralmetra.Controls
{
    public class ImageProgressButton : global::Android.Widget.ImageButton
    {
        /// <summary>
        /// Parcelable state that stores the progress alongside the base view state.
        /// </summary>
        public class SavedState : global::Android.Views.View.BaseSavedState
        {
            public SavedState(IParcelable parcel) : base(parcel) { }
            /// <summary>
            /// Reads fields in the same order WriteToParcel writes them: the base state first, then
            /// the progress.
            /// </summary>
            private SavedState(Parcel parcel) : base(parcel) { Progress = parcel.ReadInt(); }
            public override void WriteToParcel(Parcel dest, [GeneratedEnum] ParcelableWriteFlags flags)
            {
                base.WriteToParcel(dest, flags);
                dest.WriteInt(Progress);
            }
            public int Progress { get; set; }
        }

        private StateListDrawable _normalDrawable;
        private GradientDrawable _progressDrawable;
        private TypedArray _attr;
        private int _borderWidth;
        private Color _borderColor, _progressColor, _fillColor;
        private float _cornerRadius;
        /// <summary>
        /// The range is fixed at 0..100 by Init, and nothing else changes it.
        /// </summary>
        private int _progress, _maxProgress, _minProgress;

        public ImageProgressButton(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public ImageProgressButton(Context context) : base(context) { Init(context, null); }
        public ImageProgressButton(Context context, IAttributeSet attrs) : base(context, attrs) { Init(context, attrs); }
        public ImageProgressButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { Init(context, attrs); }
        public ImageProgressButton(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes) { Init(context, attrs); }

        private void Init(Context context, IAttributeSet attributeSet)
        {
            _minProgress = 0;
            _maxProgress = 100;
            _normalDrawable = new StateListDrawable();
            // Without an attribute set, the background list gets no states and _progressDrawable
            // stays null. The color setters and progress drawing therefore need a button inflated
            // with attributes.
            if (attributeSet != null)
            {
                InitAttributes(context, attributeSet);
            }
            SetBackgroundCompat(_normalDrawable);
        }

        private void InitAttributes(Context context, IAttributeSet attrs)
        {
            _attr = GetTypedArray(context, attrs, Resource.Styleable.ImageProgressButton);
            if (_attr == null) return;
            // Any exception is swallowed, so fields set before the failure keep their values, and
            // finally still recycles the TypedArray.
            try
            {
                int defaultBorderSize = Resources.GetDimensionPixelOffset(Resource.Dimension.apb_default_border_width);
                _borderWidth = _attr.GetDimensionPixelOffset(Resource.Styleable.ImageProgressButton_apb_borderWidth, defaultBorderSize);

                int defaultBorderColor = global::Android.Resource.Color.Black;
                _borderColor = _attr.GetColor(Resource.Styleable.ImageProgressButton_apb_borderColor, defaultBorderColor);

                float defaultRadiusSize = Resources.GetDimension(Resource.Dimension.apb_default_radius);
                _cornerRadius = _attr.GetDimension(Resource.Styleable.ImageProgressButton_apb_borderRadius, defaultRadiusSize);
                // The fill is transparent, so only the border and the progress bar show in the
                // background.
                _fillColor = new Color(ContextCompat.GetColor(context, global::Android.Resource.Color.Transparent));

                int defaultProgressColor = global::Android.Resource.Color.Black;
                _progressColor = _attr.GetColor(Resource.Styleable.ImageProgressButton_apb_progressColor, defaultProgressColor);

                ConstructNormalDrawable(_normalDrawable);

                // Mutate gives this button its own drawable state, so recoloring it does not
                // affect other users of the same resource.
                _progressDrawable = (GradientDrawable)ContextCompat.GetDrawable(context, Resource.Drawable.progress).Mutate();
                _progressDrawable.SetColor(_progressColor);
            }
            catch (Exception)
            {
            }
            finally
            {
                _attr.Recycle();
            }
        }

        protected void ConstructNormalDrawable(StateListDrawable list)
        {
            // StateListDrawable picks the first matching entry, so the empty state set goes last
            // as the fallback. All four entries are built the same way, so the background looks
            // identical in every state.
            list.AddState(new[] { global::Android.Resource.Attribute.StatePressed }, CreateNormalDrawable());
            list.AddState(new[] { global::Android.Resource.Attribute.StateFocused }, CreateNormalDrawable());
            list.AddState(new[] { global::Android.Resource.Attribute.StateSelected }, CreateNormalDrawable());
            list.AddState(new int[] { }, CreateNormalDrawable());
        }

        private LayerDrawable CreateNormalDrawable()
        {
            // Layer 0 of the background resource is styled as a GradientDrawable with the
            // configured radius, transparent fill and border.
            LayerDrawable gradientDrawable = (LayerDrawable)ContextCompat.GetDrawable(Context, Resource.Drawable.background).Mutate();
            GradientDrawable background = GetFromLayer(gradientDrawable, 0);
            background.SetCornerRadius(_cornerRadius);
            background.SetColor(_fillColor);
            background.SetStroke(_borderWidth, _borderColor);
            return gradientDrawable;
        }

        protected GradientDrawable GetFromLayer(LayerDrawable draw, int number_layer)
        {
            // Returns the layer at number_layer, mutated, or null when number_layer is past the
            // last layer. The cast requires that layer to be a GradientDrawable.
            if (draw.NumberOfLayers > number_layer)
            {
                return (GradientDrawable)draw.GetDrawable(number_layer).Mutate();
            }
            else
            {
                return null;
            }
        }

        protected TypedArray GetTypedArray(Context context, IAttributeSet attributeSet, int[] attr)
        {
            // Passes no default style attribute or resource, so values come from the attribute set
            // and the theme.
            return context.ObtainStyledAttributes(attributeSet, attr, 0, 0);
        }

        protected override void OnDraw(global::Android.Graphics.Canvas canvas)
        {
            // At 0 or 100 no bar is drawn. Drawing the bar before base.OnDraw leaves the image on
            // top of it.
            if (_progress > _minProgress && _progress < _maxProgress)
            {
                DrawProgress(canvas);
            }
            base.OnDraw(canvas);
        }

        private void DrawProgress(global::Android.Graphics.Canvas canvas)
        {
            // Example: progress 25 on a 200-pixel-wide button gives a bar 50 pixels wide and as
            // tall as the view.
            float percent = (float)_progress / (float)_maxProgress;
            float progressWidth = MeasuredWidth * percent;
            _progressDrawable.SetBounds(0, 0, (int)progressWidth, MeasuredHeight);
            _progressDrawable.Draw(canvas);
        }

        public void SetProgress(int progress)
        {
            // Values outside the range are stored as given; OnDraw just skips the bar for them.
            _progress = progress;
            Invalidate();
        }

        /// <summary>
        /// colorRes is a color resource id, resolved through ContextCompat before being applied to
        /// the bar.
        /// </summary>
        public void SetProgressColor(int colorRes)
        {
            _progressColor = new Color(ContextCompat.GetColor(Context, colorRes));
            _progressDrawable.SetColor(_progressColor);
            Invalidate();
        }

        public void SetProgressAndColor(int progress, int colorRes)
        {
            _progress = progress;
            _progressColor = new Color(ContextCompat.GetColor(Context, colorRes));
            _progressDrawable.SetColor(_progressColor);
            Invalidate();
        }

        public void SetBackgroundCompat(Drawable draw)
        {
            // Padding is saved and restored because assigning a background can replace it with the
            // drawable's own padding.
            int pL = PaddingLeft, pT = PaddingTop, pR = PaddingRight, pB = PaddingBottom;
            // The Background setter needs API 16; older versions use SetBackgroundDrawable.
            if ((int)Build.VERSION.SdkInt >= 16)
            {
                Background = draw;
            }
            else
            {
                SetBackgroundDrawable(draw);
            }
            SetPadding(pL, pT, pR, pB);
        }

        protected override IParcelable OnSaveInstanceState()
        {
            var savedState = new SavedState(base.OnSaveInstanceState()) { Progress = _progress };
            return savedState;
        }

        protected override void OnRestoreInstanceState(IParcelable state)
        {
            if (state is SavedState)
            {
                var savedState = state as SavedState;
                _progress = savedState.Progress;
                // The base state is restored before SetProgress redraws the view with the saved
                // value.
                base.OnRestoreInstanceState(savedState.SuperState);
                SetProgress(_progress);
            }
            else
            {
                // States of any other type are passed to the base unchanged.
                base.OnRestoreInstanceState(state);
            }
        }
      
    }
}
