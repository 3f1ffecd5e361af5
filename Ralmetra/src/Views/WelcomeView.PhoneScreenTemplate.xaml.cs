/*
 * Builds the visual tree for one templated item: a Grid with a fixed-height image row above a
 * star-sized text row, holding a tinted image and a vertical stack of two labels. The image and
 * both labels are bound to the item's ImageSource, Title and Information properties. Styles come
 * from application resources through FindStyle, and both labels switch between HTML and plain text
 * by platform.
 */
#nullable disable
using System.Collections.Generic;
using Ralmetra.Controls;
using Label = Microsoft.Maui.Controls.Label;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;

namespace Ralmetra.Views;

public partial class WelcomeView : ContentPage
{
    private sealed partial class PhoneScreenTemplate
    {
        internal WelcomeView root;

        /// <summary>
        /// Each call builds a fresh element tree with its own NameScope, so every templated item
        /// gets its own controls; the Grid root is returned as object.
        /// </summary>
        internal object LoadDataTemplate()
        {
            var nameScope = new NameScope();
            var grid = new Grid();
            {
                // Attaching the scope to the root lets names registered inside this tree resolve
                // without clashing with other items' trees.
                NameScope.SetNameScope(grid, nameScope);

                grid.SetValue(Grid.RowSpacingProperty, 0d);
                grid.SetValue(Grid.ColumnSpacingProperty, 0d);
                // Thickness(16, 0) gives 16 units on the left and right and none on the top and
                // bottom.
                grid.SetValue(Microsoft.Maui.Controls.View.MarginProperty, new Thickness(16d, 0d));
                grid.SetValue(Microsoft.Maui.Controls.View.HorizontalOptionsProperty, LayoutOptions.Fill);
                grid.SetValue(Microsoft.Maui.Controls.View.VerticalOptionsProperty, LayoutOptions.Fill);
                var imageRow = new RowDefinition();
                // Row 0 is fixed at 196 units for the image, and row 1 takes all remaining height,
                // so only the text area grows or shrinks with the item's height.
                imageRow.SetValue(RowDefinition.HeightProperty, new GridLength(196d));
                grid.RowDefinitions.Add(imageRow);
                var textRow = new RowDefinition();
                textRow.SetValue(RowDefinition.HeightProperty, GridLength.Star);
                grid.RowDefinitions.Add(textRow);
                var tintedImage = new TintedImage();
                {
                    tintedImage.SetValue(Microsoft.Maui.Controls.View.VerticalOptionsProperty, LayoutOptions.Start);
                    tintedImage.SetValue(Grid.RowProperty, 0);
                    // The binding has no explicit source, so "ImageSource" resolves against the
                    // BindingContext the item inherits. The label bindings below work the same
                    // way.
                    tintedImage.SetBinding(Microsoft.Maui.Controls.Image.SourceProperty, new Binding("ImageSource"));
                    tintedImage.SetValue(Microsoft.Maui.Controls.Image.AspectProperty, Aspect.AspectFit);
                    tintedImage.SetValue(Microsoft.Maui.Controls.View.MarginProperty, new Thickness(0d, 32d, 0d, 0d));
                    tintedImage.SetValue(VisualElement.HeightRequestProperty, 185d);
                    tintedImage.SetValue(VisualElement.WidthRequestProperty, 180d);

                    // Values set directly on the control take precedence over this style's
                    // setters, so the order of the SetValue calls and the Style assignment does
                    // not change the result.
                    tintedImage.Style = FindStyle("WhiteTintedImage");

                    grid.Children.Add(tintedImage);
                }
                {
                    var stackLayout = new StackLayout();
                    stackLayout.SetValue(Grid.RowProperty, 1);
                    stackLayout.SetValue(StackLayout.OrientationProperty, StackOrientation.Vertical);
                    stackLayout.SetValue(Microsoft.Maui.Controls.View.HorizontalOptionsProperty, LayoutOptions.Fill);
                    // End alignment keeps the labels at the bottom of the star row, leaving any
                    // spare height between them and the image.
                    stackLayout.SetValue(Microsoft.Maui.Controls.View.VerticalOptionsProperty, LayoutOptions.End);
                    stackLayout.SetValue(StackBase.SpacingProperty, 0d);
                    {
                        var titleLabel = new Label();
                        {
                            titleLabel.SetValue(Microsoft.Maui.Controls.View.HorizontalOptionsProperty, LayoutOptions.Center);
                            titleLabel.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.Center);
                            titleLabel.SetValue(Microsoft.Maui.Controls.View.VerticalOptionsProperty, LayoutOptions.End);

                            titleLabel.Style = FindStyle("WhiteLabel");
                            titleLabel.SetValue(Label.FontFamilyProperty, Constants.Fonts.MontserratSemiBold);
                            titleLabel.SetValue(Label.LineBreakModeProperty, LineBreakMode.WordWrap);
                            titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
                            titleLabel.SetValue(Label.FontSizeProperty, 16d);
                            titleLabel.SetValue(Microsoft.Maui.Controls.View.MarginProperty, new Thickness(0d, 16d, 0d, 0d));
                            // The cast applies OnPlatform's conversion for the running platform:
                            // Android renders Title as HTML and iOS as plain text. Other platforms
                            // get OnPlatform's Default, which is not set here.
                            titleLabel.SetValue(Label.TextTypeProperty, (TextType)new OnPlatform<TextType>
                            {
                                Platforms =
                                {
                                    new On{
                                        Platform = new List<string>{"Android"},
                                        Value = TextType.Html,
                                    },
                                    new On{
                                        Platform = new List<string>{"iOS"},
                                        Value = TextType.Text,
                                    },
                                },
                            });

                            stackLayout.Children.Add(titleLabel);
                        }
                        {
                            var informationLabel = new SimpleLabel();
                            {
                                informationLabel.SetValue(Microsoft.Maui.Controls.View.HorizontalOptionsProperty, LayoutOptions.Center);
                                informationLabel.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.Center);
                                informationLabel.SetValue(Microsoft.Maui.Controls.View.MarginProperty, new Thickness(0d, 16d, 0d, 0d));

                                informationLabel.Style = FindStyle("WhiteLabel");
                                informationLabel.SetValue(Label.LineBreakModeProperty, LineBreakMode.WordWrap);
                                informationLabel.SetBinding(Label.TextProperty, new Binding("Information"));
                                informationLabel.SetValue(Label.FontSizeProperty, 12d);
                                // This is the same per-platform choice as for the title, so
                                // Information is parsed as HTML on Android and shown verbatim on
                                // iOS.
                                informationLabel.SetValue(Label.TextTypeProperty, (TextType)new OnPlatform<TextType>
                                {
                                    Platforms =
                                    {
                                        new On{
                                            Platform = new List<string>{"Android"},
                                            Value = TextType.Html,
                                        },
                                        new On{
                                            Platform = new List<string>{"iOS"},
                                            Value = TextType.Text,
                                        },
                                    },
                                });

                                stackLayout.Children.Add(informationLabel);
                            }
                        }
                    }
                    grid.Children.Add(stackLayout);
                }
            }
            return grid;
        }

        /// <summary>
        /// This looks only in Application.Current.Resources, so Application.Current must be set and
        /// the key defined there. The result is cast to Style, so a resource of another type under
        /// the same key fails the cast.
        /// </summary>
        private static Style FindStyle(string key)
        {
            return (Style)Application.Current.Resources[key];
        }
    }
}
