using System.Windows.Input;
using Microsoft.Maui.Controls;
using Ralmetra.Theme;

namespace Ralmetra.Controls;

/// <summary>
/// The player's cover image (Source) with a "sample" label (SampleText, shown while
/// IsSampleVisible) and, while IsSleepModeActive, the sleep-mode panel: a progress ring at
/// SleepModeProgress (0-100), the time left in SleepModeText and a cancel button running
/// SleepModeCancelCommand, coloured by SleepModeTheme.
/// </summary>
public class PlaybackCover : View
{
    public static readonly BindableProperty SourceProperty =
        BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(PlaybackCover), null);

    public static readonly BindableProperty IsSampleVisibleProperty =
        BindableProperty.Create(nameof(IsSampleVisible), typeof(bool), typeof(PlaybackCover), false);

    public static readonly BindableProperty SampleTextProperty =
        BindableProperty.Create(nameof(SampleText), typeof(string), typeof(PlaybackCover), null);

    public static readonly BindableProperty IsSleepModeActiveProperty =
        BindableProperty.Create(nameof(IsSleepModeActive), typeof(bool), typeof(PlaybackCover), false);

    public static readonly BindableProperty SleepModeProgressProperty =
        BindableProperty.Create(nameof(SleepModeProgress), typeof(float), typeof(PlaybackCover), 0f);

    public static readonly BindableProperty SleepModeTextProperty =
        BindableProperty.Create(nameof(SleepModeText), typeof(string), typeof(PlaybackCover), null);

    public static readonly BindableProperty SleepModeThemeProperty =
        BindableProperty.Create(nameof(SleepModeTheme), typeof(SleepModeTheme), typeof(PlaybackCover), null,
            defaultValueCreator: _ => SleepModeTheme.Of(Ralmetra.Theme.AppTheme.Current));

    public static readonly BindableProperty SleepModeCancelCommandProperty =
        BindableProperty.Create(nameof(SleepModeCancelCommand), typeof(ICommand), typeof(PlaybackCover), null);

    public static readonly BindableProperty SleepModeCancelCommandParameterProperty =
        BindableProperty.Create(nameof(SleepModeCancelCommandParameter), typeof(object), typeof(PlaybackCover), null);

    public ImageSource Source
    {
        get => (ImageSource)GetValue(SourceProperty);
        set => SetValue(SourceProperty, value);
    }

    public bool IsSampleVisible
    {
        get => (bool)GetValue(IsSampleVisibleProperty);
        set => SetValue(IsSampleVisibleProperty, value);
    }

    public string SampleText
    {
        get => (string)GetValue(SampleTextProperty);
        set => SetValue(SampleTextProperty, value);
    }

    public bool IsSleepModeActive
    {
        get => (bool)GetValue(IsSleepModeActiveProperty);
        set => SetValue(IsSleepModeActiveProperty, value);
    }

    public float SleepModeProgress
    {
        get => (float)GetValue(SleepModeProgressProperty);
        set => SetValue(SleepModeProgressProperty, value);
    }

    public string SleepModeText
    {
        get => (string)GetValue(SleepModeTextProperty);
        set => SetValue(SleepModeTextProperty, value);
    }

    public SleepModeTheme SleepModeTheme
    {
        get => (SleepModeTheme)GetValue(SleepModeThemeProperty);
        set => SetValue(SleepModeThemeProperty, value);
    }

    public ICommand SleepModeCancelCommand
    {
        get => (ICommand)GetValue(SleepModeCancelCommandProperty);
        set => SetValue(SleepModeCancelCommandProperty, value);
    }

    public object SleepModeCancelCommandParameter
    {
        get => GetValue(SleepModeCancelCommandParameterProperty);
        set => SetValue(SleepModeCancelCommandParameterProperty, value);
    }
}
