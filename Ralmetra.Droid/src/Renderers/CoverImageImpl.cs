/*
 * Draws overlays on top of an Android ImageView after the view has drawn its own image. The
 * overlays are a white fog when cover opacity is below one, an options button on a gradient in the
 * top-right corner, a reading progress bar along the bottom, and right-aligned ebook and audio
 * format icons tinted by download state. Each overlay reads its inputs from Func properties
 * evaluated at draw time, so callers change what is shown by setting a delegate and then calling
 * RequestInvalidate. Paints, drawables and color filters are created lazily on first use and
 * cached until Dispose releases them and detaches the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;
using AndroidX.Core.Content;
using Ralmetra.Constants;
using Ralmetra.Droid.Extensions;
using Color = Microsoft.Maui.Graphics.Color;
using Optional.Linq;
using Optional.Unsafe;
using Ralmetra.Core.Utils.Client.Extensions;
using Optional;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Math = System.Math;

namespace Ralmetra.Droid.Renderers
{
  internal class CoverImageImpl : IDisposable
  {
    /// <summary>
    /// Converts every dimension from device-independent units to pixels once, using the view's
    /// context, so drawing never repeats the conversion; a null view is rejected before anything is
    /// stored.
    /// </summary>
    public CoverImageImpl(ImageView imageView)
    {
      if (imageView == null)
      {
        throw new ArgumentNullException(nameof(imageView));
      }

      _imageView = imageView.Some();

      Context context = imageView.Context;
      _formatIconDimen = (int)context.ToPixels(FormatIconDimen);
      _gradientBoxDimen = (int)context.ToPixels(GradientBoxDimen);
      _optionsButtonDimen = (int)context.ToPixels(OptionsButtonDimen);
      _readingProgressBarHeight = (int)context.ToPixels(ReadingProgressBarHeight);
      // Pixel size of one unit, used only to push the options button past the right edge of the
      // view.
      _pixelDimen = (int)context.ToPixels(1);

      // Installs defaults so AfterOnDraw can call every delegate without null checks.
      InitProperties();
    }

    /// <summary>
    /// Read on each draw; any value below 1 triggers the fog overlay, and the fog gets more opaque
    /// as this value drops.
    /// </summary>
    public Func<double> CoverOpacity
    {
      get => _coverOpacity;
      set => this.SetFuncProperty(ref _coverOpacity, value);
    }

    public Func<bool> IsOptionsButtonVisible
    {
      get => _isOptionsButtonVisible;
      set => this.SetFuncProperty(ref _isOptionsButtonVisible, value);
    }

    public Func<bool> IsReadingProgressVisible
    {
      get => _isReadingProgressVisible;
      set => this.SetFuncProperty(ref _isReadingProgressVisible, value);
    }

    /// <summary>
    /// Taken as a percentage; AfterOnDraw clamps it to 0..100 before use.
    /// </summary>
    public Func<int> ReadingProgress
    {
      get => _readingProgress;
      set => this.SetFuncProperty(ref _readingProgress, value);
    }

    public Func<Color> ReadingProgressBackgroundColor
    {
      get => _readingProgressBackgroundColor;
      set => this.SetFuncProperty(ref _readingProgressBackgroundColor, value);
    }

    public Func<Color> ReadingProgressColor
    {
      get => _readingProgressColor;
      set => this.SetFuncProperty(ref _readingProgressColor, value);
    }

    public Func<bool> IsAudioFormatIconVisible
    {
      get => _isAudioFormatIconVisible;
      set => this.SetFuncProperty(ref _isAudioFormatIconVisible, value);
    }

    public Func<bool> IsEbookFormatIconVisible
    {
      get => _isEbookFormatIconVisible;
      set => this.SetFuncProperty(ref _isEbookFormatIconVisible, value);
    }

    public Func<bool> IsAudioFormatDownloaded
    {
      get => _isAudioFormatDownloaded;
      set => this.SetFuncProperty(ref _isAudioFormatDownloaded, value);
    }

    public Func<bool> IsEbookFormatDownloaded
    {
      get => _isEbookFormatDownloaded;
      set => this.SetFuncProperty(ref _isEbookFormatDownloaded, value);
    }

    /// <summary>
    /// Yields None once Dispose has cleared the view, and ValueOrFailure on it then throws, so the
    /// lazy loaders need a live view.
    /// </summary>
    private Option<Context> Context => _imageView.Map(x => x.Context);

    /// <summary>
    /// Dispose calls this again, setting the properties back to these defaults.
    /// </summary>
    private void InitProperties()
    {
      CoverOpacity = () => 1;
      IsOptionsButtonVisible = () => false;
      IsReadingProgressVisible = () => false;
      ReadingProgress = () => 0;
      ReadingProgressBackgroundColor = () => null;
      ReadingProgressColor = () => null;
      IsAudioFormatIconVisible = () => false;
      IsEbookFormatIconVisible = () => false;
      IsAudioFormatDownloaded = () => false;
      IsEbookFormatDownloaded = () => false;
    }

    /// <summary>
    /// Meant to run after the view's own drawing so the overlays land on top of the image; the
    /// order fog, options button, progress bar, icons lets later overlays cover earlier ones.
    /// </summary>
    public void AfterOnDraw(Canvas canvas)
    {
      int controlWidth = _imageView.Map(iv => iv.Width).ValueOrDefault();
      int controlHeight = _imageView.Map(iv => iv.Height).ValueOrDefault();
      // A zero size covers both a view that has not been laid out and a disposed one, since a None
      // view yields 0 here.
      if (controlWidth == 0
          || controlHeight == 0)
      {
        return;
      }

      if (CoverOpacity() < 1)
      {
        DrawCoverFog(canvas, controlWidth, controlHeight);
      }

      if (IsOptionsButtonVisible())
      {
        DrawOptionsButton(canvas, controlWidth);
      }

      // Clamping turns 150 into 100 and -5 into 0; a clamped 0 skips the bar even when it is set
      // visible.
      int readingProgress = Math.Max(0, Math.Min(100, ReadingProgress()));
      if (IsReadingProgressVisible()
          && readingProgress > 0)
      {
        DrawReadingProgress(canvas, controlWidth, controlHeight, readingProgress);
      }

      List<Drawable> formatIconDrawables = PrepareFormatIcons( );
      if (formatIconDrawables.IsEmpty())
      {
        return;
      }

      DrawIcons(canvas, controlWidth, controlHeight, formatIconDrawables);
    }

    /// <summary>
    /// Builds the icon list left to right, ebook before audio; each drawable is loaded once and
    /// reused, but its tint is set again on every draw because download state can change between
    /// draws.
    /// </summary>
    private List<Drawable> PrepareFormatIcons()
    {
      void SetDownloadColor(Drawable drawable, bool isDownloaded)
      {
        drawable.SetColorFilter(isDownloaded
                                  ? _downloadedColorFilter.ValueOrDefault()
                                  : _notDownloadedColorFilter.ValueOrDefault());
      }

      List<Drawable> formatIconDrawables = new List<Drawable>();
      // Creates the filters before either icon needs one; on a None filter ValueOrDefault would
      // pass null to SetColorFilter.
      InitFormatFilters();

      if (IsEbookFormatIconVisible())
      {
        // ValueOr runs the loader only while the cache is empty.
        Drawable ebookDrawable = _ebookDrawable.ValueOr(() => ContextCompat.GetDrawable(Context.ValueOrFailure(), Resource.Drawable.ic_book));
        SetDownloadColor(ebookDrawable, IsEbookFormatDownloaded());

        _ebookDrawable = ebookDrawable.Some();
        formatIconDrawables.Add(ebookDrawable);
      }

      if (IsAudioFormatIconVisible())
      {
        Drawable audioDrawable = _audioDrawable.ValueOr(() => ContextCompat.GetDrawable(Context.ValueOrFailure(), Resource.Drawable.ic_headphones));
        SetDownloadColor(audioDrawable, IsAudioFormatDownloaded());

        _audioDrawable = audioDrawable.Some();
        formatIconDrawables.Add(audioDrawable);
      }

      return formatIconDrawables;
    }

    /// <summary>
    /// Both filters use SrcIn, which replaces the icon's color with the filter color and keeps the
    /// icon's alpha.
    /// </summary>
    private void InitFormatFilters()
    {
      _downloadedColorFilter.MatchNone(() => _downloadedColorFilter =
                                               new PorterDuffColorFilter(Colors.FormatIconDownloaded.ToAndroid(), PorterDuff.Mode.SrcIn).Some());
      _notDownloadedColorFilter.MatchNone(() => _notDownloadedColorFilter =
                                                  new PorterDuffColorFilter(Colors.FormatIconNotDownloaded.ToAndroid(), PorterDuff.Mode.SrcIn).Some());
    }

    /// <summary>
    /// Covers the whole view with white at an alpha that is the inverse of the cover opacity,
    /// fading the image toward white.
    /// </summary>
    private void DrawCoverFog(Canvas canvas, int controlWidth, int controlHeight)
    {
      // Example: opacity 0.6 gives (int)(255 * 0.4) = 102 alpha; opacity 0 gives full white.
      int targetOpacity = (int)(HexMaxValue * (1 - CoverOpacity()));

      // Keeps the cached paint only while its stored opacity matches; any other value builds a new
      // paint for that opacity.
      _coverFogPaint = _coverFogPaint
                         .Where(x => x.Opacity == targetOpacity)
                         .Or(() => (targetOpacity, new Paint(PaintFlags.AntiAlias)
                                                   {
                                                     Color = global::Android.Graphics.Color.White,
                                                     Alpha = targetOpacity
                                                   }));

      canvas.DrawRect(0, 0, controlWidth, controlHeight, _coverFogPaint.Map(x => x.Paint).ValueOrFailure());
    }

    /// <summary>
    /// Draws a gradient square in the top-right corner, then the options icon over it, shifted to
    /// the right.
    /// </summary>
    private void DrawOptionsButton(Canvas canvas, int controlWidth)
    {
      InitOptionsDrawables();

      int right = controlWidth;
      int left = right - _gradientBoxDimen;
      int bottom = _gradientBoxDimen;

      _gradientDrawable.MatchSome(drawable =>
                                  {
                                    drawable.SetBounds(left, 0, right, bottom);
                                    drawable.Draw(canvas);
                                  });

      // The button's right edge is the view width plus four units: with 3 px per unit and a width
      // of 300 it ends at 312, past the view's edge, and a 60 px button then starts at 252.
      right = _imageView.Map(iv => iv.Width).ValueOrDefault() + OptionsButtonRightBoundConstant * _pixelDimen;
      left = right - _optionsButtonDimen;
      bottom = _optionsButtonDimen;

      _optionsButtonDrawable.MatchSome(drawable =>
                                       {
                                         drawable.SetBounds(left, 0, right, bottom);
                                         drawable.Draw(canvas);
                                       });
    }

    /// <summary>
    /// Loads each drawable on first use only.
    /// </summary>
    private void InitOptionsDrawables()
    {
      _gradientDrawable.MatchNone(() => _gradientDrawable = ContextCompat.GetDrawable(Context.ValueOrFailure(), Resource.Drawable.bg_grad_box_black_hatched).Some());
      _optionsButtonDrawable.MatchNone(() => _optionsButtonDrawable = ContextCompat.GetDrawable(Context.ValueOrFailure(), Resource.Drawable.ic_vertical_options).Some());
    }

    /// <summary>
    /// Draws a full-width background strip of bar height along the bottom edge, then paints the
    /// progress part over it from the left.
    /// </summary>
    private void DrawReadingProgress(Canvas canvas, int controlWidth, int controlHeight, int readingProgress)
    {
      int top = controlHeight - _readingProgressBarHeight;
      int bottom = controlHeight;
      int left = 0;
      int right = controlWidth;

      // Example: a width of 300 at 40 percent gives 120 px; the cast to int drops any fraction.
      int progressBarWidth = (int)(controlWidth * readingProgress / 100.0);

      Color readingProgressBgColor = ReadingProgressBackgroundColor();
      // Like the fog paint, each paint is cached with the color it was built for and rebuilt when
      // the delegate returns a color that does not compare equal.
      _progressBgPaint = _progressBgPaint
                           .Where(x => x.Color == readingProgressBgColor)
                           .Or(() => (readingProgressBgColor, new Paint { Color = readingProgressBgColor.ToAndroid() }));

      canvas.DrawRect(left, top, right, bottom, _progressBgPaint.Map(x => x.Paint).ValueOrFailure());

      Color readingProgressColor = ReadingProgressColor();
      _progressPaint = _progressPaint
                         .Where(x => x.Color == readingProgressColor)
                         .Or(() => (readingProgressColor, new Paint { Color = readingProgressColor.ToAndroid() }));

      canvas.DrawRect(left, top, progressBarWidth, bottom, _progressPaint.Map(x => x.Paint).ValueOrFailure());
    }

    /// <summary>
    /// Lays the icons out as equal squares, right-aligned and sitting just above the progress
    /// strip, each painted over a white square.
    /// </summary>
    private void DrawIcons(Canvas canvas, int controlWidth, int controlHeight, List<Drawable> formatIconDrawables)
    {
      _iconBgPaint.MatchNone(() => _iconBgPaint = new Paint { Color = global::Android.Graphics.Color.White }.Some());

      int iconBottom = controlHeight - _readingProgressBarHeight;
      // Example with 60 px icons, a width of 300 and two icons: iconLeft is 180, giving bounds
      // 180-240 and 240-300.
      int iconLeft = controlWidth - formatIconDrawables.Count * _formatIconDimen;
      int iconTop = iconBottom - _formatIconDimen;

      for (int iconIndex = 0; iconIndex < formatIconDrawables.Count; iconIndex++)
      {
        int iconLeftBound = iconLeft + iconIndex * _formatIconDimen;
        int iconRightBound = iconLeft + (iconIndex + 1) * _formatIconDimen;

        _iconBgPaint.MatchSome(paint => canvas.DrawRect(iconLeftBound, iconTop, iconRightBound, iconBottom, paint));

        Drawable drawable = formatIconDrawables[iconIndex];
        drawable.SetBounds(iconLeftBound, iconTop, iconRightBound, iconBottom);
        drawable.Draw(canvas);
      }
    }

    /// <summary>
    /// Uses PostInvalidate, which may be called off the UI thread; does nothing after disposal or
    /// when the view's Java handle is zero.
    /// </summary>
    public void RequestInvalidate()
    {
      if (_isDisposed)
      {
        return;
      }

      _imageView
        .Where(iv => iv.Handle != IntPtr.Zero)
        .MatchSome(iv => iv.PostInvalidate());
    }

    /// <summary>
    /// A second call returns at once.
    /// </summary>
    public void Dispose()
    {
      if (_isDisposed)
      {
        return;
      }

      _isDisposed = true;

      InitProperties();
      DisposeNativeObjects();
    }

    private void DisposeNativeObjects()
    {
      // Clearing the view first means any later AfterOnDraw sees a zero size and returns early.
      _imageView = Option.None<ImageView>();

      _iconBgPaint.MatchSome(paint => paint.Dispose());
      _iconBgPaint = Option.None<Paint>();

      _coverFogPaint.MatchSome(x => x.Paint.Dispose());
      _coverFogPaint = Option.None<(int Opacity, Paint Paint)>();

      _progressBgPaint.MatchSome(x => x.Paint.Dispose());
      _progressBgPaint = Option.None<(Color Color, Paint Paint)>();

      _progressPaint.MatchSome(x => x.Paint.Dispose());
      _progressPaint = Option.None<(Color Color, Paint Paint)>();

      _ebookDrawable.MatchSome(drawable => drawable.Dispose());
      _ebookDrawable = Option.None<Drawable>();

      _audioDrawable.MatchSome(drawable => drawable.Dispose());
      _audioDrawable = Option.None<Drawable>();

      _gradientDrawable.MatchSome(drawable => drawable.Dispose());
      _gradientDrawable = Option.None<Drawable>();

      _optionsButtonDrawable.MatchSome(drawable => drawable.Dispose());
      _optionsButtonDrawable = Option.None<Drawable>();

      _downloadedColorFilter.MatchSome(filter => filter.Dispose());
      _downloadedColorFilter = Option.None<PorterDuffColorFilter>();

      _notDownloadedColorFilter.MatchSome(filter => filter.Dispose());
      _notDownloadedColorFilter = Option.None<PorterDuffColorFilter>();
    }

    /// <summary>
    /// Sizes in device-independent units; the constructor converts them to pixels.
    /// </summary>
    private const int FormatIconDimen = 20;
    private const int GradientBoxDimen = 40;
    private const int OptionsButtonDimen = 20;
    private const int ReadingProgressBarHeight = 3;
    /// <summary>
    /// Full alpha for an Android paint.
    /// </summary>
    private const int HexMaxValue = 255;
    private const int OptionsButtonRightBoundConstant = 4;

    private readonly int _formatIconDimen;
    private readonly int _gradientBoxDimen;
    private readonly int _optionsButtonDimen;
    private readonly int _readingProgressBarHeight;
    private readonly int _pixelDimen;

    private Option<ImageView> _imageView;
    private bool _isDisposed;

    private Option<PorterDuffColorFilter> _downloadedColorFilter;
    private Option<PorterDuffColorFilter> _notDownloadedColorFilter;

    private Option<Paint> _iconBgPaint;
    private Option<Drawable> _ebookDrawable;
    private Option<Drawable> _audioDrawable;
    private Option<Drawable> _gradientDrawable;
    private Option<Drawable> _optionsButtonDrawable;
    /// <summary>
    /// Each paint is paired with the value it was built from, and that value is checked before the
    /// paint is reused.
    /// </summary>
    private Option<(int Opacity, Paint Paint)> _coverFogPaint;
    private Option<(Color Color, Paint Paint)> _progressBgPaint;
    private Option<(Color Color, Paint Paint)> _progressPaint;

    private Func<double> _coverOpacity;
    private Func<bool> _isOptionsButtonVisible;
    private Func<bool> _isReadingProgressVisible;
    private Func<int> _readingProgress;
    private Func<Color> _readingProgressBackgroundColor;
    private Func<Color> _readingProgressColor;
    private Func<bool> _isAudioFormatIconVisible;
    private Func<bool> _isEbookFormatIconVisible;
    private Func<bool> _isAudioFormatDownloaded;
    private Func<bool> _isEbookFormatDownloaded;
  }
}
