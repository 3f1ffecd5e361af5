using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Ralmetra.Shelf.Publication
{
    /// <summary>
    /// A publication's cover (its binding context an IPublicationCoverModel): the cover image,
    /// CoverWidth wide and half as high again (a width of 100 gives 150), over a grey placeholder;
    /// with showDownloadState, the download progress under it while the model shows one.
    /// </summary>
    public class PublicationCoverView : ContentView
    {
        public static readonly BindableProperty CoverWidthProperty = BindableProperty.Create(nameof(CoverWidth), typeof(double), typeof(PublicationCoverView), 120d,
            propertyChanged: (bindable, _, _) => ((PublicationCoverView)bindable).ApplyCoverWidth());

        /// <summary>
        /// Cover height to width.
        /// </summary>
        private const double CoverAspectRatio = 1.5;

        private readonly Image _cover = new Image { Aspect = Aspect.AspectFill, BackgroundColor = Constants.Colors.RalmetraLightGray };

        public PublicationCoverView(bool showDownloadState)
        {
            _cover.SetBinding(Image.SourceProperty, nameof(IPublicationCoverModel.CoverUrl));
            _cover.SetBinding(OpacityProperty, nameof(IPublicationCoverModel.ShowTransparentCover), converter: new Controls.Converters.BoolToDoubleConverter { PositiveValue = 0.4, NegativeValue = 1 });
            var layout = new VerticalStackLayout { Spacing = 4, Children = { _cover } };
            if (showDownloadState)
            {
                var progress = new ProgressBar();
                progress.SetBinding(ProgressBar.ProgressProperty, nameof(IPublicationCoverModel.DownloadProgress), converter: new DownloadProgressConverter());
                progress.SetBinding(IsVisibleProperty, nameof(IPublicationCoverModel.ShowDownloadProgress));
                layout.Children.Add(progress);
            }

            Content = layout;
            ApplyCoverWidth();
        }

        public double CoverWidth
        {
            get => (double)GetValue(CoverWidthProperty);
            set => SetValue(CoverWidthProperty, value);
        }

        private void ApplyCoverWidth()
        {
            _cover.WidthRequest = CoverWidth;
            _cover.HeightRequest = CoverWidth * CoverAspectRatio;
        }

        /// <summary>
        /// A whole-number percentage as the bar's fraction (50 gives 0.5).
        /// </summary>
        private sealed class DownloadProgressConverter : IValueConverter
        {
            public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
                value is int percent ? percent / 100d : 0d;

            public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
                throw new System.NotSupportedException();
        }
    }
}
