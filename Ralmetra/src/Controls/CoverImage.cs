using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Ralmetra.Controls;

/// <summary>
/// A publication's cover drawn at CoverOpacity, with the marks the platform draws over it: the
/// audiobook and e-book format icons (each shown or not, downloaded or not), the options button,
/// and the reading progress bar (ReadingProgress percent, in ReadingProgressColor over
/// ReadingProgressBackgroundColor).
/// </summary>
public class CoverImage : FastImage
{
    public static readonly BindableProperty CoverOpacityProperty =
        BindableProperty.Create(nameof(CoverOpacity), typeof(double), typeof(CoverImage), 1d);

    public static readonly BindableProperty IsAudioFormatIconVisibleProperty =
        BindableProperty.Create(nameof(IsAudioFormatIconVisible), typeof(bool), typeof(CoverImage), false);

    public static readonly BindableProperty IsEbookFormatIconVisibleProperty =
        BindableProperty.Create(nameof(IsEbookFormatIconVisible), typeof(bool), typeof(CoverImage), false);

    public static readonly BindableProperty IsAudioFormatDownloadedProperty =
        BindableProperty.Create(nameof(IsAudioFormatDownloaded), typeof(bool), typeof(CoverImage), false);

    public static readonly BindableProperty IsEbookFormatDownloadedProperty =
        BindableProperty.Create(nameof(IsEbookFormatDownloaded), typeof(bool), typeof(CoverImage), false);

    public static readonly BindableProperty IsOptionsButtonVisibleProperty =
        BindableProperty.Create(nameof(IsOptionsButtonVisible), typeof(bool), typeof(CoverImage), false);

    public static readonly BindableProperty IsReadingProgressVisibleProperty =
        BindableProperty.Create(nameof(IsReadingProgressVisible), typeof(bool), typeof(CoverImage), false);

    public static readonly BindableProperty ReadingProgressProperty =
        BindableProperty.Create(nameof(ReadingProgress), typeof(int), typeof(CoverImage), 0);

    public static readonly BindableProperty ReadingProgressBackgroundColorProperty =
        BindableProperty.Create(nameof(ReadingProgressBackgroundColor), typeof(Color), typeof(CoverImage), Colors.LightGray);

    public static readonly BindableProperty ReadingProgressColorProperty =
        BindableProperty.Create(nameof(ReadingProgressColor), typeof(Color), typeof(CoverImage), Colors.Green);

    public double CoverOpacity
    {
        get => (double)GetValue(CoverOpacityProperty);
        set => SetValue(CoverOpacityProperty, value);
    }

    public bool IsAudioFormatIconVisible
    {
        get => (bool)GetValue(IsAudioFormatIconVisibleProperty);
        set => SetValue(IsAudioFormatIconVisibleProperty, value);
    }

    public bool IsEbookFormatIconVisible
    {
        get => (bool)GetValue(IsEbookFormatIconVisibleProperty);
        set => SetValue(IsEbookFormatIconVisibleProperty, value);
    }

    public bool IsAudioFormatDownloaded
    {
        get => (bool)GetValue(IsAudioFormatDownloadedProperty);
        set => SetValue(IsAudioFormatDownloadedProperty, value);
    }

    public bool IsEbookFormatDownloaded
    {
        get => (bool)GetValue(IsEbookFormatDownloadedProperty);
        set => SetValue(IsEbookFormatDownloadedProperty, value);
    }

    public bool IsOptionsButtonVisible
    {
        get => (bool)GetValue(IsOptionsButtonVisibleProperty);
        set => SetValue(IsOptionsButtonVisibleProperty, value);
    }

    public bool IsReadingProgressVisible
    {
        get => (bool)GetValue(IsReadingProgressVisibleProperty);
        set => SetValue(IsReadingProgressVisibleProperty, value);
    }

    public int ReadingProgress
    {
        get => (int)GetValue(ReadingProgressProperty);
        set => SetValue(ReadingProgressProperty, value);
    }

    public Color ReadingProgressBackgroundColor
    {
        get => (Color)GetValue(ReadingProgressBackgroundColorProperty);
        set => SetValue(ReadingProgressBackgroundColorProperty, value);
    }

    public Color ReadingProgressColor
    {
        get => (Color)GetValue(ReadingProgressColorProperty);
        set => SetValue(ReadingProgressColorProperty, value);
    }
}
