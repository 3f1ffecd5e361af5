using System;
using System.Globalization;
using Microsoft.Maui.Controls;
using Ralmetra.Viewer.Sample;

namespace Ralmetra.Controls.Converters;

/// <summary>
/// A sample's download state to the icon in the reader's download circle: pause while it is
/// queued or downloading, download while it is not (or failed), none once it is downloaded.
/// </summary>
public class DownloadStateIconSampleConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value switch
    {
        SampleModelState.InDownloadQueue or SampleModelState.NotFinishedDownload => ImageSource.FromFile("ic_pause"),
        SampleModelState.NotDownloaded or SampleModelState.Error => ImageSource.FromFile("ic_download"),
        _ => null
    };

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
