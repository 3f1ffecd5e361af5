/*
 * Shows a list of book view models as a vertical, virtualized grid of clickable tiles and reports
 * clicks as item indices. The constructor builds the grid once. The item style is loaded from
 * XAML, and the item template is put together in code from element factories. SetSource then binds
 * the books. Each generated tile is a Button whose template is the tile layout. A click is mapped
 * from the button's data context back to the book's position in the grid's items and pushed to
 * ItemClickedStream. The constructor must run before the other members, since GridView reads the
 * Widget it sets.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Ralmetra.Kindle.Common.Models;
using Ralmetra.Kindle.Common.Widgets;
using Ralmetra.Kindle.Windows.Converters;
using Ralmetra.Kindle.Windows.Extensions;
using WpfToolkit.Controls;
using Xwt.WPFBackend;
using Color = System.Windows.Media.Color;
using Image = System.Windows.Controls.Image;
using GridView = WpfToolkit.Controls.GridView;
using CommonResources = Ralmetra.Kindle.Common.Resources;

namespace Ralmetra.Kindle.Windows.Widgets
{
    public class BooksGridViewBackend : WidgetBackend, IBooksGridViewBackend
    {
        /// <summary>
        /// Fixed sizes in device-independent pixels. A tile is ItemWidth 95 by ItemHeight 245, and
        /// the 90-wide cover, title and author sit inside it.
        /// </summary>
        private const double GridViewWidth = 764;
        private const double GridViewHeight = 275;
        /// <summary>
        /// Opacity of the white fog over a cover: 0.8 when the bound flag is true, 0 (invisible)
        /// when it is false.
        /// </summary>
        private const double BookSelectedOpacity = 0.8;
        private const double BookUnselectedOpacity = 0.0;
        private const double DeviceStatusMargin = 5;
        private const double CoverWidth = 90;
        private const double CoverMaxHeight = 135;
        private const double TextSectionHeight = 110;
        private const double ItemWidth = 95;
        private const double ItemHeight = 245;
        private const double CheckButtonSize = 40;
        /// <summary>
        /// How many items are kept realized beyond the visible ones. The count is in items because
        /// the constructor sets the cache unit to Item.
        /// </summary>
        private const double ItemCacheLength = 7.0;
        /// <summary>
        /// Passed to the single ellipsis converter that the title and author bindings share.
        /// </summary>
        private const int MaxTextLength = 40;
        private const string CheckButtonImageName = "check_button.png";
        private const string ItemStyleResourcePath = "Widgets/BooksGridViewItemStyle.xaml";
        private static readonly Thickness ZeroThickness = new Thickness(0);
        /// <summary>
        /// One check-mark bitmap, built on first use. The template is built in the constructor, so
        /// the bitmap loads then, and every tile's check image uses this same instance.
        /// </summary>
        private readonly Lazy<BitmapImage> _checkButtonImage =
            new Lazy<BitmapImage>(() => CreateCheckButtonImage());

        private readonly StringEllipsisConverter _ellipsisConverter =
            new StringEllipsisConverter(MaxTextLength);

        /// <summary>
        /// Source of item clicks. It is exposed only through ItemClickedStream, so outside code can
        /// subscribe but cannot push values.
        /// </summary>
        private readonly Subject<int> _itemClickedSubject = new Subject<int>();

        public BooksGridViewBackend()
        {
            // Field initializers have already run at this point, so the converter and check image
            // that CreateItemTemplate uses are ready.
            GridView = new GridView
            {
                Orientation = Orientation.Vertical,
                Width = GridViewWidth,
                Height = GridViewHeight,
                BorderThickness = ZeroThickness,
                Padding = ZeroThickness,
                ItemContainerStyle = CreateItemStyle(),
                ItemTemplate = CreateItemTemplate(),
                SpacingMode = SpacingMode.BetweenItemsOnly
            };

            // These attached properties go on the grid after Widget is assigned. With recycling,
            // tile containers are reused for other books while scrolling, so a tile's DataContext
            // changes over time. HandleClick therefore reads it only at click time.
            ScrollViewer.SetHorizontalScrollBarVisibility(GridView, ScrollBarVisibility.Hidden);
            ScrollViewer.SetVerticalScrollBarVisibility(GridView, ScrollBarVisibility.Auto);
            VirtualizingPanel.SetCacheLengthUnit(GridView, VirtualizationCacheLengthUnit.Item);
            VirtualizingPanel.SetCacheLength(GridView, new VirtualizationCacheLength(ItemCacheLength));
            VirtualizingPanel.SetVirtualizationMode(GridView, VirtualizationMode.Recycling);
        }

        private BitmapImage CheckButtonImage => _checkButtonImage.Value;

        /// <summary>
        /// Typed view of Xwt's Widget. The cast fails if Widget holds anything other than the grid
        /// set in the constructor.
        /// </summary>
        protected GridView GridView
        {
            get => (GridView) Widget;
            set => Widget = value;
        }

        public IObservable<int> ItemClickedStream => _itemClickedSubject.AsObservable();

        /// <summary>
        /// Replaces the bound books. A null argument throws before the current source is touched.
        /// </summary>
        public void SetSource(IEnumerable<IReadOnlyBookViewModel> books)
        {
            GridView.ItemsSource = books ?? throw new ArgumentNullException(nameof(books));
        }

        private static Style CreateItemStyle()
        {
            // Loads the item container style from a XAML file packaged with the application,
            // addressed by a relative resource path.
            return (Style)XamlReader.Load(Application.GetResourceStream(new System.Uri(ItemStyleResourcePath, System.UriKind.Relative)).Stream);
        }

        private DataTemplate CreateItemTemplate()
        {
            return new DataTemplate
            {
                DataType = typeof(BookViewModel),
                VisualTree = CreateItemTemplateContent()
            };
        }

        /// <summary>
        /// Builds one tile: a vertical stack of cover grid, title and author, wrapped in a button.
        /// The cover image, fog, status label and check mark all share row 1 of the cover grid and
        /// are layered in the order appended. So the fog covers the image, and the check mark draws
        /// on top of everything.
        /// </summary>
        private FrameworkElementFactory CreateItemTemplateContent()
        {
            FrameworkElementFactory stackPanel = CreateStackPanelElement(ItemWidth, ItemHeight);
            FrameworkElementFactory coverGrid = CreateCoverGridElement(ItemWidth, CoverMaxHeight);
            stackPanel.AppendChild(coverGrid);
            FrameworkElementFactory coverImage = CreateCoverImageElement(CoverWidth);
            coverImage.SetValue(Grid.RowProperty, 1);
            coverGrid.AppendChild(coverImage);
            FrameworkElementFactory fogRectangle = CreateFogRectangleElement(CoverWidth);
            fogRectangle.SetValue(Grid.RowProperty, 1);
            coverGrid.AppendChild(fogRectangle);
            FrameworkElementFactory deviceStatus = CreateDeviceStatusElement(DeviceStatusMargin);
            deviceStatus.SetValue(Grid.RowProperty, 1);
            coverGrid.AppendChild(deviceStatus);
            FrameworkElementFactory checkButton = CreateCheckButtonElement(CheckButtonImage);
            checkButton.SetValue(Grid.RowProperty, 1);
            coverGrid.AppendChild(checkButton);
            FrameworkElementFactory title = CreateTitleElement(CoverWidth, _ellipsisConverter);
            stackPanel.AppendChild(title);
            FrameworkElementFactory author = CreateAuthorElement(CoverWidth, _ellipsisConverter);
            stackPanel.AppendChild(author);
            return CreateButtonElement(stackPanel);
        }

        private static FrameworkElementFactory CreateStackPanelElement(double itemWidth, double itemHeight)
        {
            var stackPanel = new FrameworkElementFactory(typeof(StackPanel));
            stackPanel.SetValue(FrameworkElement.WidthProperty, itemWidth);
            stackPanel.SetValue(FrameworkElement.HeightProperty, itemHeight);
            stackPanel.SetValue(StackPanel.OrientationProperty, Orientation.Vertical);
            stackPanel.SetValue(FrameworkElement.MarginProperty, ZeroThickness);
            return stackPanel;
        }

        /// <summary>
        /// A fixed 95x135 grid with a star row 0 and an auto row 1. Row 1 takes the height of the
        /// cover placed in it, and row 0 fills the space above, so covers sit at the bottom. For
        /// example, a 600x900 cover scaled to width 90 is 135 tall and fills the grid. A wider
        /// cover gets a shorter row 1, though never below the image's MinHeight of 90, and leaves
        /// empty space above.
        /// </summary>
        private static FrameworkElementFactory CreateCoverGridElement(double itemWidth, double coverMaxHeight)
        {
            var grid = new FrameworkElementFactory(typeof(Grid));
            grid.SetValue(FrameworkElement.HeightProperty, coverMaxHeight);
            grid.SetValue(FrameworkElement.MinHeightProperty, coverMaxHeight);
            grid.SetValue(FrameworkElement.WidthProperty, itemWidth);
            grid.SetValue(FrameworkElement.MinWidthProperty, itemWidth);
            grid.SetValue(FrameworkElement.MarginProperty, ZeroThickness);

            var row1 = new FrameworkElementFactory(typeof(RowDefinition));
            row1.SetValue(RowDefinition.HeightProperty, new GridLength(1, GridUnitType.Star));
            grid.AppendChild(row1);
            var row2 = new FrameworkElementFactory(typeof(RowDefinition));
            row2.SetValue(RowDefinition.HeightProperty, GridLength.Auto);
            grid.AppendChild(row2);

            return grid;
        }

        /// <summary>
        /// Image bound to the book's CoverPath through a converter that yields the bitmap. Uniform
        /// stretch keeps the aspect ratio at width 90. MinHeight reuses the width value, so the
        /// cover is at least 90 tall.
        /// </summary>
        private static FrameworkElementFactory CreateCoverImageElement(double width)
        {
            var image = new FrameworkElementFactory(typeof(Image));
            image.SetBinding(Image.SourceProperty, new Binding(nameof(ReadOnlyBookViewModel.CoverPath))
            {
                Converter = new StringOptionToBitmapImageConverter()
            });
            image.SetValue(FrameworkElement.WidthProperty, width);
            image.SetValue(FrameworkElement.MinWidthProperty, width);
            image.SetValue(FrameworkElement.MinHeightProperty, width);
            image.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);
            image.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Bottom);
            image.SetValue(Image.StretchDirectionProperty, StretchDirection.Both);
            image.SetValue(Image.StretchProperty, Stretch.Uniform);

            return image;
        }

        /// <summary>
        /// White rectangle laid over the cover. It has no height set, so it stretches to row 1's
        /// height. Its opacity follows CanShowOpacity through the converter: 0.8 when true, 0 when
        /// false.
        /// </summary>
        private static FrameworkElementFactory CreateFogRectangleElement(double width)
        {
            var fogRectangle = new FrameworkElementFactory(typeof(Rectangle));
            fogRectangle.SetValue(FrameworkElement.WidthProperty, width);
            fogRectangle.SetValue(FrameworkElement.MinWidthProperty, width);
            fogRectangle.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Left);
            fogRectangle.SetValue(Shape.FillProperty, CommonResources.WhiteColor.ToSolidColorBrush());
            fogRectangle.SetBinding(UIElement.OpacityProperty, new Binding(nameof(ReadOnlyBookViewModel.CanShowOpacity))
            {
                Converter = new BooleanToDoubleConverter(BookSelectedOpacity, BookUnselectedOpacity)
            });

            return fogRectangle;
        }

        /// <summary>
        /// Label at the top right of the cover showing the book's DeviceStatus. Its text and its
        /// background each come from a separate converter applied to the same bound value.
        /// </summary>
        private static FrameworkElementFactory CreateDeviceStatusElement(double statusMargin)
        {
            var deviceStatus = new FrameworkElementFactory(typeof(TextBlock));
            deviceStatus.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Top);
            deviceStatus.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            deviceStatus.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);
            deviceStatus.SetValue(TextBlock.FontFamilyProperty, new FontFamily(CommonResources.FontArial8Bold.Family));
            deviceStatus.SetValue(TextBlock.FontSizeProperty, CommonResources.FontArial8Bold.Size);
            deviceStatus.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            deviceStatus.SetValue(TextBlock.PaddingProperty, new Thickness(5, 2, 5, 2));
            deviceStatus.SetValue(FrameworkElement.MarginProperty, new Thickness(statusMargin, statusMargin, 0, 0));
            deviceStatus.SetBinding(TextBlock.TextProperty, new Binding(nameof(ReadOnlyBookViewModel.DeviceStatus))
            {
                Converter = new DeviceBookStatusToStringConverter()
            });
            deviceStatus.SetBinding(TextBlock.BackgroundProperty, new Binding(nameof(ReadOnlyBookViewModel.DeviceStatus))
            {
                Converter = new DeviceBookStatusToBackgroundColorConverter()
            });
            deviceStatus.SetValue(TextBlock.ForegroundProperty, new Binding(nameof(ReadOnlyBookViewModel.DeviceStatus))
            {
                Converter = new DeviceBookStatusToForegroundColorConverter()
            });

            return deviceStatus;
        }

        /// <summary>
        /// A fixed 40x40 check mark centered over the cover. The standard visibility converter
        /// shows it when IsSelected is true and collapses it otherwise.
        /// </summary>
        private static FrameworkElementFactory CreateCheckButtonElement(BitmapImage image)
        {
            var checkButton = new FrameworkElementFactory(typeof(Image));
            checkButton.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            checkButton.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            checkButton.SetValue(FrameworkElement.WidthProperty, CheckButtonSize);
            checkButton.SetValue(FrameworkElement.HeightProperty, CheckButtonSize);
            checkButton.SetValue(Image.SourceProperty, image);
            checkButton.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(ReadOnlyBookViewModel.IsSelected))
            {
                Converter = new BooleanToVisibilityConverter()
            });

            return checkButton;
        }

        private static BitmapImage CreateCheckButtonImage()
        {
            var bitmapImage = new BitmapImage();
            bitmapImage.LoadFromEmbededResource(CheckButtonImageName);
            return bitmapImage;
        }

        /// <summary>
        /// Title text passed through the shared ellipsis converter, wrapped within width 90 and
        /// placed 10 below the cover.
        /// </summary>
        private static FrameworkElementFactory CreateTitleElement(double width, StringEllipsisConverter ellipsisConverter)
        {
            var title = new FrameworkElementFactory(typeof(TextBlock));
            title.SetValue(FrameworkElement.WidthProperty, width);
            title.SetBinding(TextBlock.TextProperty, new Binding(nameof(ReadOnlyBookViewModel.Title))
            {
                Converter = ellipsisConverter
            });
            title.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);
            title.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
            title.SetValue(TextBlock.FontFamilyProperty, new FontFamily(CommonResources.FontMontserrat11.Family));
            title.SetValue(TextBlock.FontSizeProperty, CommonResources.FontMontserrat11.Size);
            title.SetValue(TextBlock.FontWeightProperty, FontWeights.SemiBold);
            title.SetValue(TextBlock.ForegroundProperty, CommonResources.DarkGreyColor.ToSolidColorBrush());
            title.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 10, 0, 0));

            return title;
        }

        /// <summary>
        /// Author text in the same layout as the title, but in a lighter grey at regular weight,
        /// placed 5 below the title.
        /// </summary>
        private static FrameworkElementFactory CreateAuthorElement(double width, StringEllipsisConverter ellipsisConverter)
        {
            var author = new FrameworkElementFactory(typeof(TextBlock));
            author.SetValue(FrameworkElement.WidthProperty, width);
            author.SetBinding(TextBlock.TextProperty, new Binding(nameof(ReadOnlyBookViewModel.Author))
            {
                Converter = ellipsisConverter
            });
            author.SetValue(TextBlock.TextAlignmentProperty, TextAlignment.Center);
            author.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
            author.SetValue(TextBlock.FontFamilyProperty, new FontFamily(CommonResources.FontArial11.Family));
            author.SetValue(TextBlock.FontSizeProperty, CommonResources.FontArial11.Size);
            author.SetValue(TextBlock.ForegroundProperty, CommonResources.GreyColor.ToSolidColorBrush());
            author.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 5, 0, 0));

            return author;
        }

        /// <summary>
        /// Uses the tile layout as the button's ControlTemplate, so the tile replaces the button's
        /// own look while the button still raises Click. The handler is attached on the factory, so
        /// each generated button gets it.
        /// </summary>
        private FrameworkElementFactory CreateButtonElement(FrameworkElementFactory visualTree)
        {
            var customButton = new FrameworkElementFactory(typeof(Button));
            customButton.SetValue(FrameworkElement.WidthProperty, ItemWidth);
            customButton.SetValue(FrameworkElement.HeightProperty, ItemHeight);
            customButton.SetValue(Control.TemplateProperty, new ControlTemplate { VisualTree = visualTree });
            customButton.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(HandleClick));

            return customButton;
        }

        private void HandleClick(object sender, RoutedEventArgs e)
        {
            // Clicks are ignored unless the sender is a Button whose data context is a book view
            // model.
            if (sender is Button button && button.DataContext is IReadOnlyBookViewModel book)
            {
                // Clicks are reported by the book's position among the items bound through SetSource.
                if (GridView.ItemsSource != null)
                {
                    // Position of the clicked book among the grid's current items. For example,
                    // clicking the third book of the bound list emits 2.
                    int index = GridView.Items.IndexOf(book);

                    // A book that is no longer among the items yields -1, and no event is sent.
                    if (index == -1)
                    {
                        return;
                    }

                    _itemClickedSubject.OnNext(index);
                }
            }
        }
    }
}
