/*
 * Builds a search box as a three-column grid. A search icon fills a fixed 30-pixel first column, a
 * text box spans the other two, and a clear button sits in the last 40-pixel column over the text
 * box's right end. Every text change passes the whole current text to the callback given to the
 * constructor. The clear button empties the text, which raises the same change event, so the
 * callback then receives an empty string.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ralmetra.Kindle.Windows.Extensions;
using Ralmetra.Kindle.Windows.Utils;
using CommonResources = Ralmetra.Kindle.Common.Resources;

namespace Ralmetra.Kindle.Windows.Widgets.SearchEntry
{
    public class SearchEntry : Grid
    {
        private const string ClearButtonImageName = "ic_icon_darkgrey_close.png";
        private const string SearchImageName = "ic_search.png";

        private const int ClearButtonSize = 36;
        private const int ImageSize = 20;
        private const int BoxHeight = 40;

        private readonly Thickness _clearButtonMargin = new Thickness(0, 1, 0, 0);
        private readonly Button _clearButton;
        private readonly Action<string> _onTextChanged;
        private readonly Image _searchImage;
        /// <summary>
        /// The 20-pixel icon plus this 10-pixel right margin fills the 30-pixel first column
        /// exactly. The 10 above and below bring the height to 40, the same as the text box.
        /// </summary>
        private readonly Thickness _searchImageMargin = new Thickness(0, 10, 10, 10);
        private readonly TextBox _textBox;
        private readonly Thickness _boxPadding = new Thickness(16, 10, 10, 10);

        public SearchEntry(Action<string> onTextChanged)
        {
            _onTextChanged = onTextChanged ?? throw new ArgumentNullException(nameof(onTextChanged));

            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30, GridUnitType.Pixel) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Pixel) });

            _searchImage = CreateSearchImage();
            Grid.SetColumn(_searchImage, 0);

            _textBox = CreateTextBox();
            _textBox.TextChanged += OnTextChanged;
            Grid.SetColumn(_textBox, 1);
            // Spanning columns 1 and 2 lets the box's border run under the clear button, so the
            // button appears to sit inside the box.
            Grid.SetColumnSpan(_textBox, 2);

            _clearButton = new Button
            {
                Content = CreateClearButtonImage(),
                Background = CommonResources.WhiteColor.ToSolidColorBrush(),
                BorderThickness = new Thickness(0),
                Margin = _clearButtonMargin,
                Height = ClearButtonSize,
                Width = ClearButtonSize
            };
            // The predicate always returns true, so the clear button is never disabled.
            _clearButton.Command = new DelegateCommand(OnClearButtonClicked, () => true);
            Grid.SetColumn(_clearButton, 2);
            
            // A Grid draws its children in the order they are added, so the clear button, added
            // last, is drawn over the text box in column 2.
            Children.Add(_searchImage);
            Children.Add(_textBox);
            Children.Add(_clearButton);
        }

        /// <summary>
        /// Used for both icons: a 20x20 image whose bitmap is loaded from the embedded resource
        /// with the given name.
        /// </summary>
        private static Image CreateImage(string imageName)
        {
            var image = new Image { Height = ImageSize, Width = ImageSize };
            var stream = new BitmapImage();
            stream.LoadFromEmbededResource(imageName);
            image.Source = stream;
            return image;
        }

        private static Image CreateClearButtonImage()
        {
            return CreateImage(ClearButtonImageName);
        }

        private TextBox CreateTextBox()
        {
            var textBox = new TextBox
            {
                TextAlignment = TextAlignment.Left,
                FontFamily = new FontFamily(CommonResources.FontArial14.Family),
                Foreground = CommonResources.DarkGreyColor.ToSolidColorBrush(),
                FontWeight = FontWeights.Normal,
                FontSize = CommonResources.FontArial14.Size,
                Height = BoxHeight,
                VerticalContentAlignment = VerticalAlignment.Center,
                BorderBrush = CommonResources.Black20Transparent.ToSolidColorBrushWithAlpha(),
                Padding = _boxPadding
            };
            
            return textBox;
        }

        private Image CreateSearchImage()
        {
            var image = CreateImage(SearchImageName);
            image.Margin = _searchImageMargin;
            return image;
        }
        
        /// <summary>
        /// Sends the full text, not the change, on every edit, including programmatic ones such as
        /// the clear button setting the text to empty.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            _onTextChanged(_textBox.Text);
        }

        private void OnClearButtonClicked()
        {
            _textBox.Text = string.Empty;
        }
    }
}
