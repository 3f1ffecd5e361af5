/*
 * Builds in code the visual tree for one tablet onboarding page: a two-row grid with an image on
 * top and a bottom-anchored stack holding a title label and an information label. All displayed
 * content comes from bindings to OnBoardingScreen property names, so the tree shows whatever
 * binding context the host assigns; LoadDataTemplate sets none itself. Every control is created up
 * front, then configured and attached to its parent, and the finished grid is returned as a plain
 * object.
 */
using Ralmetra.Constants;
using Ralmetra.Controls;
using Label = Microsoft.Maui.Controls.Label;
using Ralmetra.Controls.Behavior.BasedOnOrientation;
using Ralmetra.ViewModels.OnBoarding;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;

namespace Ralmetra.Views;

public partial class WelcomeView : ContentPage, IDisposable
{
    private sealed partial class TabletScreenTemplate
    {
        internal WelcomeView root;

        /// <summary>
        /// Each call builds a fresh tree from new instances, so no control is shared between two
        /// returned grids.
        /// </summary>
        internal object LoadDataTemplate()
        {
          RowDefinition imageRow = new RowDefinition();
          RowDefinition textRow = new RowDefinition();
          string montserratSemiBold = Fonts.MontserratSemiBold;
          AdaptiveVisibilityBehavior adaptiveVisibilityBehavior = new AdaptiveVisibilityBehavior();
          TintedImage tintedImage = new TintedImage();
          On titleAndroid = new On();
          On titleIos = new On();
          OnPlatform<TextType> titleTextType = new OnPlatform<TextType>();
          SimpleLabel titleLabel = new SimpleLabel();
          On informationAndroid = new On();
          On informationIos = new On();
          OnPlatform<TextType> informationTextType = new OnPlatform<TextType>();
          SimpleLabel informationLabel = new SimpleLabel();
          StackLayout stackLayout = new StackLayout();
          Grid grid = new Grid();
          grid.RowSpacing = 0.0;
          grid.ColumnSpacing = 0.0;
          grid.Margin = new Thickness(16.0, 0.0);
          grid.HorizontalOptions = LayoutOptions.Fill;
          grid.VerticalOptions = LayoutOptions.Fill;
          // Row 0 is Auto, so its height follows the image: 328 requested plus 32 top margin gives
          // 360 when shown; row 1 is Star and takes the rest, e.g. about 640 of a 1000-unit-tall
          // page.
          imageRow.Height = GridLength.Auto;
          grid.RowDefinitions.Add(imageRow);
          textRow.Height = GridLength.Star;
          grid.RowDefinitions.Add(textRow);
          tintedImage.VerticalOptions = LayoutOptions.Start;
          tintedImage.SetValue(Grid.RowProperty, 0);
          tintedImage.SetBinding(Image.SourceProperty, nameof(OnBoardingScreen.ImageSource));
          tintedImage.Aspect = Aspect.AspectFit;
          tintedImage.Margin = new Thickness(0.0, 32.0, 0.0, 0.0);
          tintedImage.HeightRequest = 328.0;
          // Properties set directly on this image, such as HeightRequest and Margin, outrank any
          // setters in the dynamically looked-up style, whatever order they are assigned in.
          tintedImage.SetDynamicResource(VisualElement.StyleProperty, "WhiteTintedImage");
          adaptiveVisibilityBehavior.OnLandscapeValue = false;
          adaptiveVisibilityBehavior.OnPortraitValue = true;
          // The behavior is attached to the image alone, so the label stack in row 1 is not
          // affected by it.
          tintedImage.Behaviors.Add(adaptiveVisibilityBehavior);
          grid.Children.Add(tintedImage);
          stackLayout.SetValue(Grid.RowProperty, 1);
          stackLayout.Orientation = StackOrientation.Vertical;
          stackLayout.HorizontalOptions = LayoutOptions.Fill;
          // End places the stack at the bottom of the star row, leaving any spare height between
          // image and text.
          stackLayout.VerticalOptions = LayoutOptions.End;
          stackLayout.Spacing = 0.0;
          titleLabel.HorizontalOptions = LayoutOptions.Center;
          titleLabel.HorizontalTextAlignment = TextAlignment.Center;
          titleLabel.VerticalOptions = LayoutOptions.End;
          titleLabel.SetDynamicResource(VisualElement.StyleProperty, "WhiteLabel");
          // This local font and size override the "WhiteLabel" style for the title only; the
          // information label keeps whatever font the style or platform gives.
          titleLabel.FontFamily = montserratSemiBold;
          titleLabel.LineBreakMode = LineBreakMode.WordWrap;
          titleLabel.SetBinding(Label.TextProperty, nameof(OnBoardingScreen.Title));
          titleLabel.FontSize = 24.0;
          titleLabel.Margin = new Thickness(0.0, 32.0, 0.0, 0.0);
          // Android interprets the bound title as HTML, iOS as plain text; other platforms get
          // default(TextType), which is Text.
          titleAndroid.Platform = new List<string>(1) { "Android" };
          titleAndroid.Value = TextType.Html;
          titleTextType.Platforms.Add(titleAndroid);
          titleIos.Platform = new List<string>(1) { "iOS" };
          titleIos.Value = TextType.Text;
          titleTextType.Platforms.Add(titleIos);
          titleLabel.TextType = titleTextType;
          stackLayout.Children.Add(titleLabel);
          informationLabel.HorizontalOptions = LayoutOptions.Center;
          informationLabel.HorizontalTextAlignment = TextAlignment.Center;
          informationLabel.Margin = new Thickness(0.0, 16.0, 0.0, 0.0);
          informationLabel.SetDynamicResource(VisualElement.StyleProperty, "WhiteLabel");
          informationLabel.LineBreakMode = LineBreakMode.WordWrap;
          informationLabel.SetBinding(Label.TextProperty, nameof(OnBoardingScreen.Information));
          informationLabel.FontSize = 16.0;
          // Separate On and OnPlatform instances are built for each label, mirroring the title's
          // per-platform text types.
          informationAndroid.Platform = new List<string>(1) { "Android" };
          informationAndroid.Value = TextType.Html;
          informationTextType.Platforms.Add(informationAndroid);
          informationIos.Platform = new List<string>(1) { "iOS" };
          informationIos.Value = TextType.Text;
          informationTextType.Platforms.Add(informationIos);
          informationLabel.TextType = informationTextType;
          stackLayout.Children.Add(informationLabel);
          // Grid.Row was set on each child, so the order of adding to grid.Children does not
          // decide their rows.
          grid.Children.Add(stackLayout);
          return grid;
        }
    }
}
