/*
 * Holds the state of a cover's overlays (format icons, download flags, options button, reading
 * progress with its colors, and cover opacity) and hands overlay drawing to a CoverImageImpl
 * helper. Init builds that helper with delegates that read this view's properties. Each setter
 * stores its value and calls TryInvalidate, which passes a redraw request to the helper. OnDraw
 * draws the image and then lets the helper paint on top. Dispose disposes the helper and drops it,
 * so later calls find nothing to act on.
 */
using System;
using System.Collections.Concurrent;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Ralmetra.Constants;
using Ralmetra.Droid.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Theme;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Droid.Renderers
{
    /// <summary>
    /// Cover image with overlays for format, download state, options and reading progress, drawn
    /// after the image by CoverImageImpl. Each property setter ignores values that do not change,
    /// and triggers a redraw only through TryInvalidate.
    /// </summary>
    public class DroidCoverImage : DroidFastImage
    {
        /// <summary>
        /// Every use goes through MatchSome, so an unset helper turns invalidation and overlay
        /// drawing into no-ops rather than errors.
        /// </summary>
        private Option<CoverImageImpl> _coverImageImpl;
        /// <summary>
        /// Turning this off never drops a change: the setters still store their values, and the
        /// helper reads them through its delegates on the next draw.
        /// </summary>
        public bool ShouldInvalidateOnPropertyChanged { get; set; } = true;

        private bool _isAudioFormatIconVisible;
        private bool _isEbookFormatIconVisible;
        private bool _isAudioFormatDownloaded;
        private bool _isEbookFormatDownloaded;
        private bool _isOptionsButtonVisible;
        private bool _isReadingProgressVisible;

        /// <summary>
        /// Compared only by equality, with no clamping, so any int is stored and reaches the helper
        /// unchanged.
        /// </summary>
        private int _readingProgress;

        /// <summary>
        /// Each public constructor calls Init, so the helper exists before any property is first
        /// set.
        /// </summary>
        public DroidCoverImage(Context context) : base(context)
        {
            Init();
        }

        public DroidCoverImage(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Init();
        }

        public DroidCoverImage(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            Init();
        }

        public DroidCoverImage(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Init();
        }

        /// <summary>
        /// This constructor skips Init, so an instance created from a Java handle has no helper.
        /// Its property changes request no redraw, and OnDraw draws only the base image.
        /// </summary>
        protected DroidCoverImage(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Starts fully opaque. DroidCollectionCoversView sets 0.2 or 0.6 here while its stack is
        /// selected, and 1.0 otherwise.
        /// </summary>
        private double _coverOpacity = 1.0;

        public double CoverOpacity
        {
            get => _coverOpacity;
            set
            {
                // A difference smaller than double.Epsilon means the value is unchanged, so no
                // redraw happens.
                if (Math.Abs(_coverOpacity - value) < double.Epsilon)
                {
                    return;
                }

                _coverOpacity = value;
                TryInvalidate();
            }
        }

        public bool IsAudioFormatIconVisible
        {
            get => _isAudioFormatIconVisible;
            set
            {
                if (_isAudioFormatIconVisible == value)
                {
                    return;
                }

                _isAudioFormatIconVisible = value;
                TryInvalidate();
            }
        }

        public bool IsEbookFormatIconVisible
        {
            get => _isEbookFormatIconVisible;
            set
            {
                if (_isEbookFormatIconVisible == value)
                {
                    return;
                }

                _isEbookFormatIconVisible = value;
                TryInvalidate();
            }
        }

        public bool IsAudioFormatDownloaded
        {
            get => _isAudioFormatDownloaded;
            set
            {
                if (_isAudioFormatDownloaded == value)
                {
                    return;
                }

                _isAudioFormatDownloaded = value;
                TryInvalidate();
            }
        }

        public bool IsEbookFormatDownloaded
        {
            get => _isEbookFormatDownloaded;
            set
            {
                if (_isEbookFormatDownloaded == value)
                {
                    return;
                }

                _isEbookFormatDownloaded = value;
                TryInvalidate();
            }
        }

        public bool IsOptionsButtonVisible
        {
            get => _isOptionsButtonVisible;
            set
            {
                if (_isOptionsButtonVisible == value)
                {
                    return;
                }

                _isOptionsButtonVisible = value;
                TryInvalidate();
            }
        }

        public bool IsReadingProgressVisible
        {
            get => _isReadingProgressVisible;
            set
            {
                if (_isReadingProgressVisible == value)
                {
                    return;
                }

                _isReadingProgressVisible = value;
                TryInvalidate();
            }
        }

        public int ReadingProgress
        {
            get => _readingProgress;
            set
            {
                if (_readingProgress == value)
                {
                    return;
                }

                _readingProgress = value;
                TryInvalidate();
            }
        }

        /// <summary>
        /// Colors are compared with ==, so assigning an equal color skips the redraw just as the
        /// other setters do.
        /// </summary>
        private Microsoft.Maui.Graphics.Color _readingProgressBackgroundColor = Colors.White75Transparent;
        public Microsoft.Maui.Graphics.Color ReadingProgressBackgroundColor
        {
            get => _readingProgressBackgroundColor;
            set
            {
                if (_readingProgressBackgroundColor == value)
                {
                    return;
                }

                _readingProgressBackgroundColor = value;
                TryInvalidate();
            }
        }

        private Microsoft.Maui.Graphics.Color _readingProgressColor = Colors.RalmetraGreen;
        public Microsoft.Maui.Graphics.Color ReadingProgressColor
        {
            get => _readingProgressColor;
            set
            {
                if (_readingProgressColor == value)
                {
                    return;
                }

                _readingProgressColor = value;
                TryInvalidate();
            }
        }

        /// <summary>
        /// CoverImageImpl reads the current values through these delegates, so it always draws the
        /// latest state without needing its own copies.
        /// </summary>
        private void Init()
        {
            // The lambdas call the getters at the moment the helper asks. Changes made while
            // invalidation was off therefore still appear once a redraw happens.
            _coverImageImpl = new CoverImageImpl(this)
            {
                CoverOpacity = () => CoverOpacity,
                IsAudioFormatIconVisible = () => IsAudioFormatIconVisible,
                IsEbookFormatIconVisible = () => IsEbookFormatIconVisible,
                IsAudioFormatDownloaded = () => IsAudioFormatDownloaded,
                IsEbookFormatDownloaded = () => IsEbookFormatDownloaded,
                IsOptionsButtonVisible = () => IsOptionsButtonVisible,
                IsReadingProgressVisible = () => IsReadingProgressVisible,
                ReadingProgress = () => ReadingProgress,
                ReadingProgressBackgroundColor = () => ReadingProgressBackgroundColor,
                ReadingProgressColor = () => ReadingProgressColor,
            }.Some();
        }

        /// <summary>
        /// Setting ShouldInvalidateOnPropertyChanged to false lets a caller batch several property
        /// changes without a redraw after each one.
        /// </summary>
        private void TryInvalidate()
        {
            // Every setter has already stored its value before calling here, so returning early
            // skips only the redraw request.
            if (!ShouldInvalidateOnPropertyChanged)
            {
                return;
            }

            // The redraw goes through the helper instead of a direct Invalidate call, and does
            // nothing once Dispose has cleared the helper.
            _coverImageImpl.MatchSome(cii => cii.RequestInvalidate());
        }

        /// <summary>
        /// Overlays are drawn after the base image so they appear on top of the cover.
        /// </summary>
        protected override void OnDraw(global::Android.Graphics.Canvas canvas)
        {
            base.OnDraw(canvas);
            // Runs only after the base image has drawn, so the format icons, download marks and
            // progress bar are layered over the cover.
            _coverImageImpl.MatchSome(cii => cii.AfterOnDraw(canvas));
        }

        /// <summary>
        /// After disposal, _coverImageImpl is None, so later invalidation or draw calls do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the disposing path tears down the helper. A call with disposing false goes
            // straight to the base class and leaves the helper in place.
            if (disposing)
            {
                _coverImageImpl.MatchSome(cii => cii.Dispose());
                _coverImageImpl = Option.None<CoverImageImpl>();
            }

            base.Dispose(disposing);
        }
    }
}
