/*
 * Extends the fast image view with an on/off tint and a tint colour. Both are re-applied through a
 * TintedFastImageImpl helper whenever either changes or a new image resource or drawable is set.
 * Every public constructor creates the helper via Init. Until the helper exists, and after
 * disposal, the helper option is empty and UpdateTint does nothing.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Optional;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace Ralmetra.Droid.Renderers
{
    public class DroidTintedFastImage : DroidFastImage
    {
        private Option<TintedFastImageImpl> _fastImageImpl;
        private bool _isTintEnabled;
        private Color _tintColor = Color.Transparent;

        public DroidTintedFastImage(Context context)
            : base(context)
        {
            Init();
        }
        
        public DroidTintedFastImage(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Init();
        }
        public DroidTintedFastImage(Context context, IAttributeSet attrs, int defStyleAttr)
            : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public DroidTintedFastImage(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        /// <summary>
        /// This constructor skips Init, so the helper option keeps its empty default and tint
        /// updates are ignored for views created this way.
        /// </summary>
        protected DroidTintedFastImage(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public bool IsTintEnabled
        {
            get => _isTintEnabled;
            set
            {
                // Unchanged values return early, so repeated assignments do not re-apply the tint.
                if (_isTintEnabled == value)
                {
                    return;
                }
                _isTintEnabled = value;
                UpdateTint();
            }
        }

        public Xamarin.Forms.Color TintColor
        {
            get => _tintColor;
            set
            {
                if (_tintColor == value)
                {
                    return;
                }
                _tintColor = value;
                UpdateTint();
            }
        }

        private void Init()
        {
            _fastImageImpl = new TintedFastImageImpl(this).Some();
            UpdateTint();
        }

        /// <summary>
        /// The tint is re-applied after every image change so the current settings also cover the
        /// new image.
        /// </summary>
        public override void SetImageResource(int resId)
        {
            base.SetImageResource(resId);
            UpdateTint();
        }

        public override void SetImageDrawable(Drawable drawable)
        {
            base.SetImageDrawable(drawable);
            UpdateTint();
        }

        private void UpdateTint() =>
            _fastImageImpl.MatchSome(fii => fii.UpdateTint(_isTintEnabled, _tintColor));
        
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes the helper once and empties the option, so any later UpdateTint call
                // does nothing.
                _fastImageImpl.MatchSome(fii => fii.Dispose());
                _fastImageImpl = Option.None<TintedFastImageImpl>();
            }
            
            base.Dispose(disposing);
        }
    }
}
