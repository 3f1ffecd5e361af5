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
        /// Builds one welcome slide from the slide's data: an illustration in the Auto row above a
        /// title and description stacked at the bottom of the Star row. Every binding is a bare
        /// path, so it resolves against whatever BindingContext the slide gets.
        /// </summary>
        internal object LoadDataTemplate()
        {
          RowDefinition rowDefinition = new RowDefinition();
          RowDefinition rowDefinition2 = new RowDefinition();
          string montserratSemiBold = Fonts.MontserratSemiBold;
          AdaptiveVisibilityBehavior adaptiveVisibilityBehavior = new AdaptiveVisibilityBehavior();
          TintedImage tintedImage = new TintedImage();
          On on = new On();
          On on2 = new On();
          OnPlatform<TextType> onPlatform = new OnPlatform<TextType>();
          SimpleLabel simpleLabel = new SimpleLabel();
          On on3 = new On();
          On on4 = new On();
          OnPlatform<TextType> onPlatform2 = new OnPlatform<TextType>();
          SimpleLabel simpleLabel2 = new SimpleLabel();
          StackLayout stackLayout = new StackLayout();
          Grid grid = new Grid();
          grid.RowSpacing = 0.0;
          grid.ColumnSpacing = 0.0;
          grid.Margin = new Thickness(16.0, 0.0);
          grid.HorizontalOptions = LayoutOptions.Fill;
          grid.VerticalOptions = LayoutOptions.Fill;
          rowDefinition.Height = GridLength.Auto;
          grid.RowDefinitions.Add(rowDefinition);
          // The Star row takes all remaining height, and the stack's End alignment pushes the text
          // to the bottom of it. When the image hides in landscape, the Auto row collapses and the
          // text still sits low.
          rowDefinition2.Height = GridLength.Star;
          grid.RowDefinitions.Add(rowDefinition2);
          tintedImage.VerticalOptions = LayoutOptions.Start;
          tintedImage.SetValue(Grid.RowProperty, 0);
          tintedImage.SetBinding(Image.SourceProperty, nameof(OnBoardingScreen.ImageSource));
          tintedImage.Aspect = Aspect.AspectFit;
          tintedImage.Margin = new Thickness(0.0, 32.0, 0.0, 0.0);
          // The fixed 328 height with AspectFit scales the illustration to fit without cropping,
          // and VerticalOptions Start keeps it at the top of its row.
          tintedImage.HeightRequest = 328.0;
          tintedImage.SetDynamicResource(VisualElement.StyleProperty, "WhiteTintedImage");
          // The image shows only in portrait; in landscape the behaviour hides it to leave room
          // for the text.
          adaptiveVisibilityBehavior.OnLandscapeValue = false;
          adaptiveVisibilityBehavior.OnPortraitValue = true;
          tintedImage.Behaviors.Add(adaptiveVisibilityBehavior);
          grid.Children.Add(tintedImage);
          stackLayout.SetValue(Grid.RowProperty, 1);
          stackLayout.Orientation = StackOrientation.Vertical;
          stackLayout.HorizontalOptions = LayoutOptions.Fill;
          stackLayout.VerticalOptions = LayoutOptions.End;
          stackLayout.Spacing = 0.0;
          simpleLabel.HorizontalOptions = LayoutOptions.Center;
          simpleLabel.HorizontalTextAlignment = TextAlignment.Center;
          simpleLabel.VerticalOptions = LayoutOptions.End;
          simpleLabel.SetDynamicResource(VisualElement.StyleProperty, "WhiteLabel");
          simpleLabel.FontFamily = montserratSemiBold;
          simpleLabel.LineBreakMode = LineBreakMode.WordWrap;
          simpleLabel.SetBinding(Label.TextProperty, nameof(OnBoardingScreen.Title));
          simpleLabel.FontSize = 24.0;
          simpleLabel.Margin = new Thickness(0.0, 32.0, 0.0, 0.0);
          // Android renders the bound text as HTML, so markup in the title shows as formatting
          // there. On iOS the same string is shown as plain text, tags included.
          on.Platform = new List<string>(1) { "Android" };
          on.Value = TextType.Html;
          onPlatform.Platforms.Add(on);
          on2.Platform = new List<string>(1) { "iOS" };
          on2.Value = TextType.Text;
          onPlatform.Platforms.Add(on2);
          simpleLabel.TextType = onPlatform;
          stackLayout.Children.Add(simpleLabel);
          simpleLabel2.HorizontalOptions = LayoutOptions.Center;
          simpleLabel2.HorizontalTextAlignment = TextAlignment.Center;
          simpleLabel2.Margin = new Thickness(0.0, 16.0, 0.0, 0.0);
          simpleLabel2.SetDynamicResource(VisualElement.StyleProperty, "WhiteLabel");
          simpleLabel2.LineBreakMode = LineBreakMode.WordWrap;
          simpleLabel2.SetBinding(Label.TextProperty, nameof(OnBoardingScreen.Information));
          simpleLabel2.FontSize = 16.0;
          // Same per-platform split as the title, so the description markup must read acceptably
          // as plain text on iOS.
          on3.Platform = new List<string>(1) { "Android" };
          on3.Value = TextType.Html;
          onPlatform2.Platforms.Add(on3);
          on4.Platform = new List<string>(1) { "iOS" };
          on4.Value = TextType.Text;
          onPlatform2.Platforms.Add(on4);
          simpleLabel2.TextType = onPlatform2;
          stackLayout.Children.Add(simpleLabel2);
          grid.Children.Add(stackLayout);
          return grid;
        }
    }
}
