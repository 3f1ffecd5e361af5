/*
 * Draws a cover image through the base fast-image view and then passes the canvas to a
 * KindleCoverImageImpl helper, which adds drawing based on a cover opacity and a device
 * publication status. Each setter stores its value and asks the helper to invalidate. The helper
 * reads both values through delegates, so every draw sees the latest ones.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Ralmetra.Kindle.Common.Data;
using Optional;

namespace Ralmetra.Droid.Renderers
{
    public class DroidKindleCoverImage : DroidFastImage
    {
        private KindleDevicePublicationStatus _devicePublicationStatus;
        private Option<KindleCoverImageImpl> _coverImageImpl;
        /// <summary>
        /// Opacity handed to the helper; fully opaque until SetCoverOpacity is called.
        /// </summary>
        private double _coverOpacity = 1;

        /// <summary>
        /// This handle constructor skips Init, so the helper option stays empty and invalidation,
        /// the extra drawing and helper disposal do nothing.
        /// </summary>
        protected DroidKindleCoverImage(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public DroidKindleCoverImage(Context context) : base(context)
        {
            Init();
        }

        public DroidKindleCoverImage(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public DroidKindleCoverImage(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs,
            defStyleAttr)
        {
            Init();
        }

        public DroidKindleCoverImage(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(
            context, attrs, defStyleAttr,
            defStyleRes)
        {
            Init();
        }

        private void Init()
        {
            // The lambdas read the fields when called rather than copying them, so later setter
            // calls reach the helper without rebuilding it.
            _coverImageImpl = Option.Some(
                new KindleCoverImageImpl(
                    this)
                {
                    CoverOpacity = () => _coverOpacity,
                    DevicePublicationStatus = () => _devicePublicationStatus
                });
        }

        public void SetCoverOpacity(double opacity)
        {
            _coverOpacity = opacity;
            TryInvalidate();
        }

        public void SetDevicePublicationStatus(KindleDevicePublicationStatus status)
        {
            _devicePublicationStatus = status;
            TryInvalidate();
        }

        private void TryInvalidate()
        {
            _coverImageImpl.MatchSome(cii => { cii.RequestInvalidate(); });
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
            // The base image is drawn first so the helper paints over the finished picture.
            _coverImageImpl.MatchSome(cii => { cii.AfterOnDraw(canvas); });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _coverImageImpl.MatchSome(cii => { cii.Dispose(); });
                // Emptying the option after disposal makes any later invalidate or draw skip the
                // disposed helper.
                _coverImageImpl = Option.None<KindleCoverImageImpl>();
            }

            base.Dispose(disposing);
        }
    }
}
