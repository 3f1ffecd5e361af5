using System;
using System.Globalization;
using Microsoft.Maui.Controls;

namespace Ralmetra.Controls.Converters;

/// <summary>
/// Seconds of audio (played or left to play) as the player shows them: hh:mm:ss. A value that is
/// no number of seconds gives an empty text; back, a text that is no such time gives 0.
/// </summary>
public class PlaybackPositionConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is int seconds ? TimeSpan.FromSeconds(Math.Max(seconds, 0)).ToString(@"hh\:mm\:ss", culture) : string.Empty;

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        TimeSpan.TryParseExact(value as string, @"hh\:mm\:ss", culture, out var time) ? (int)time.TotalSeconds : 0;
}
