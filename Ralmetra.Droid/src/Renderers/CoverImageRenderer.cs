/*
 * Renders a CoverImage on Android. The base fast-image renderer draws the picture, and a
 * CoverImageImpl then paints overlays onto the same canvas. When an element is attached, the impl
 * receives delegates that read cover opacity, format icon and download flags, options button
 * visibility and reading-progress values from the current element at draw time, instead of copies
 * of them. A change to any of those bindable properties only requests a redraw. Disposing releases
 * the impl once and replaces it with None, so later draw, attach and property calls do nothing.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Ralmetra.Controls;
using Ralmetra.Theme;
using Optional;
using Optional.Unsafe;
using ColorExtensions = Xamarin.Forms.Platform.Android.ColorExtensions;
using ElementChangedEventArgs = Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Microsoft.Maui.Controls.Image>;

namespace Ralmetra.Droid.Renderers
{
    [Preserve(AllMembers = true)]
    public class CoverImageRenderer : BaseFastImageRenderer<CoverImage>
    {
        /// <summary>
        /// Holds the overlay painter. Only the Context constructor creates one, so it is None for
        /// instances built from a Java handle and after disposal.
        /// </summary>
        private Option<CoverImageImpl> _coverImageImpl;
        private bool _isDisposed;

        public CoverImageRenderer(Context context)
            : base(context)
        {
            _coverImageImpl = new CoverImageImpl(this).Some();
        }

        protected CoverImageRenderer(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Resolves to null when the base holds no element.
        /// </summary>
        private CoverImage Element => ElementHandle.ValueOrDefault();

        protected override void OnDraw(Canvas canvas)
        {
            // The base image is drawn first so that the overlays land on top of it.
            base.OnDraw(canvas);

            _coverImageImpl.MatchSome(cii => cii.AfterOnDraw(canvas));
        }

        protected override void OnElementChanged(ElementChangedEventArgs e)
        {
            base.OnElementChanged(e);

            _coverImageImpl.MatchSome(cii =>
            {
                // Each lambda reads the Element property when it is called. The impl therefore
                // always sees the element attached at draw time.
                cii.CoverOpacity = () => Element.CoverOpacity;
                cii.IsAudioFormatIconVisible = () => Element.IsAudioFormatIconVisible;
                cii.IsEbookFormatIconVisible = () => Element.IsEbookFormatIconVisible;
                cii.IsAudioFormatDownloaded = () => Element.IsAudioFormatDownloaded;
                cii.IsEbookFormatDownloaded = () => Element.IsEbookFormatDownloaded;
                cii.IsOptionsButtonVisible = () => Element.IsOptionsButtonVisible;
                cii.IsReadingProgressVisible = () => Element.IsReadingProgressVisible;
                cii.ReadingProgress = () => Element.ReadingProgress;
                cii.ReadingProgressBackgroundColor = () => Element.ReadingProgressBackgroundColor;
                cii.ReadingProgressColor = () => Element.ReadingProgressColor;
            });
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == CoverImage.CoverOpacityProperty.PropertyName
                || e.PropertyName == CoverImage.IsAudioFormatIconVisibleProperty.PropertyName
                || e.PropertyName == CoverImage.IsEbookFormatIconVisibleProperty.PropertyName
                || e.PropertyName == CoverImage.IsAudioFormatDownloadedProperty.PropertyName
                || e.PropertyName == CoverImage.IsEbookFormatDownloadedProperty.PropertyName
                || e.PropertyName == CoverImage.IsOptionsButtonVisibleProperty.PropertyName
                || e.PropertyName == CoverImage.IsReadingProgressVisibleProperty.PropertyName
                || e.PropertyName == CoverImage.ReadingProgressBackgroundColorProperty.PropertyName
                || e.PropertyName == CoverImage.ReadingProgressColorProperty.PropertyName
                || e.PropertyName == CoverImage.ReadingProgressProperty.PropertyName
            )
            {
                // Only a redraw is requested here, because the delegates already return the new
                // values.
                _coverImageImpl.MatchSome(cii => cii.RequestInvalidate());
            }

            base.OnElementPropertyChanged(sender, e);
        }
        
        protected override void Dispose(bool disposing)
        {
            // The _isDisposed flag keeps the impl from being disposed twice when Dispose runs more
            // than once.
            if (!_isDisposed && disposing)
            {
                _isDisposed = true;
                _coverImageImpl.MatchSome(cii => cii.Dispose());
                _coverImageImpl = Option.None<CoverImageImpl>();
            }

            base.Dispose(disposing);
        }
    }
}
