/*
 * Builds the dashboard's user statistics panel in code as a centred root grid holding a rounded,
 * shadowed panel. The panel's inner grid has three rows: a header, a bar chart and an action
 * button. Every binding has no explicit source, so it resolves against the BindingContext the
 * returned grid inherits, which must offer IsEmpty, TrendDisplay, IsBetterThenLast, ChartData,
 * ActionTitle and Command. IsEmpty switches between two states: the average-read sentence when
 * false, and the no-stats label, image and button when true. Static resources and localized
 * strings are read once, while the tree is built.
 */
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Graphics;
using Ralmetra.Controls;
using Ralmetra.Controls.Behavior;
using Ralmetra.Controls.Effects;
using Ralmetra.Constants;
using Ralmetra.I18n;

namespace Ralmetra.Dashboard;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class DashboardTabView : MainScreenTabPage
{
    /// <summary>
    /// Creates a fresh element tree on each call; nothing here stores or reuses it.
    /// </summary>
    private Grid LoadUserStatsPanelTemplate()
    {
        var root = new Grid
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Behaviors = { new DashboardPanelSizeBehavior {VerticalMargin = 8, HorizontalMargin = 0} },
            Padding = new OnPlatform<Thickness>
            {
                Platforms =
                {
                    new On {Value = "5,10", Platform = new List<string>(1) {"iOS"}},
                    new On {Value = "0", Platform = new List<string>(1) {"Android"}}
                }
            },
            Margin = new Thickness(0),
            RowSpacing = 0,
            ColumnSpacing = 0,
        };

        var panel = new RawPanel
        {
            CornerRadius = 4,
            Padding = new Thickness(0), Margin = new Thickness(0, 4),
            HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Fill,
            Shadow = new OnPlatform<Shadow>
            {
                Platforms =
                {
                    new On
                    {
                        Platform = new List<string>(1) {"Android"},
                        Value = new Shadow
                        {
                            Brush = Brush.Black, Opacity = 0.8f, Radius = 5f, Offset = new Point(.5, .5)
                        }
                    },
                    new On
                    {
                        Platform = new List<string>(1) {"iOS"},
                        Value = new Shadow
                        {
                            Brush = Brush.Black, Opacity = 0.8f, Radius = 1, Offset = new Point(0, 0)
                        }
                    }
                }
            },
        };
        // The background follows the app theme, so it changes when the user switches between light
        // and dark mode.
        panel.SetAppThemeColor(VisualElement.BackgroundColorProperty,
            Theme.LightColors.StatsPanelBackgroundColor, Theme.DarkColors.StatsPanelBackgroundColor);
        panel.SetValue(Automation.UiIdProperty, UiId.UserStatsPanel);

        // Row 1 is star-sized, so the chart takes whatever height the auto-sized header and button
        // rows leave. Column 1 is auto-sized and only as wide as the no-stats image.
        var content = new Grid
        {
            RowSpacing = 6, ColumnSpacing = 6,
            Margin = new OnIdiom<Thickness>
            {
                Phone = new Thickness(20),
                Tablet = new Thickness(50, 20)
            },
            RowDefinitions =
            {
                new RowDefinition {Height = GridLength.Auto},
                new RowDefinition {Height = GridLength.Star},
                new RowDefinition {Height = GridLength.Auto},
            },
            ColumnDefinitions =
            {
                new ColumnDefinition {Width = GridLength.Star},
                new ColumnDefinition {Width = GridLength.Auto},
            },
        };

        var averageReadSpan = new Span
        {
            Text = Localize("AverageRead"),
        };
        averageReadSpan.SetAppThemeColor(Span.TextColorProperty,
            Theme.LightColors.SpanTextColor, Theme.DarkColors.SpanTextColor);

        var trendSpan = new Span();
        // The trend text sits between the two localized spans with no separator added here, so any
        // spacing must come from the strings themselves. Its colour is derived from the
        // IsBetterThenLast value by the converter.
        trendSpan.SetBinding(Span.TextProperty, new Binding("TrendDisplay"));
        trendSpan.SetBinding(Span.TextColorProperty, new Binding("IsBetterThenLast",
            converter: FindStaticResource("TrendColorConverter") as IValueConverter));

        var dailySpan = new Span
        {
            Text = Localize("Daily"),
        };
        dailySpan.SetAppThemeColor(Span.TextColorProperty,
            Theme.LightColors.SpanTextColor, Theme.DarkColors.SpanTextColor);

        var averageReadLabel = new Microsoft.Maui.Controls.Label
        {
            FormattedText = new FormattedString
            {
                Spans =
                {
                    averageReadSpan,
                    trendSpan,
                    dailySpan,
                }
            },
            FontFamily = Fonts.Roboto,
            FontSize = 14,
            HorizontalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.Center,
        };
        // The label spans both header columns, the same area the no-stats label and image use. The
        // inverted IsEmpty binding keeps it from showing together with them.
        Grid.SetRow(averageReadLabel, 0);
        Grid.SetColumnSpan(averageReadLabel, 2);
        averageReadLabel.SetValue(Automation.UiIdProperty, UiId.UserStatsAvgReadLabel);
        averageReadLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEmpty",
            converter: FindStaticResource("InvertedBooleanValueConverter") as IValueConverter));
        content.Children.Add(averageReadLabel);

        // The type is fully qualified because both Microsoft.Maui.Controls and Ralmetra.Controls
        // are imported, and a bare Label would be ambiguous.
        var noStatsLabel = new Ralmetra.Controls.Label
        {
            Style = FindStaticResource("SecondaryLabel") as Style,
            Text = Localize("AverageReadNoStats"),
            FontFamily = Fonts.Roboto,
            FontSize = 14,
            HorizontalOptions = LayoutOptions.Start,
            HorizontalTextAlignment = TextAlignment.Start,
        };
        Grid.SetRow(noStatsLabel, 0);
        Grid.SetColumn(noStatsLabel, 0);
        noStatsLabel.SetValue(Automation.UiIdProperty, UiId.UserStatsAvgReadNoStatsLabel);
        noStatsLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEmpty"));
        content.Children.Add(noStatsLabel);

        // The empty-state icon is drawn at 62 by 44 and tinted with a theme-dependent colour.
        var noStatsImage = new TintedFastImage
        {
            Source = ImageSource.FromFile("ic_empty_reading_stats"),
            ImageWidthRequest = 62,
            ImageHeightRequest = 44,
            IsTintEnabled = true,
        };
        noStatsImage.SetAppThemeColor(TintedFastImage.TintColorProperty,
            Theme.LightColors.StatsPanelTintColor, Theme.DarkColors.StatsPanelTintColor);

        // Grid placement, the 6-unit right margin and the IsEmpty visibility binding are all
        // applied to this wrapper rather than to the image.
        var noStatsImageView = new ContentView
        {
            Content = noStatsImage,
            Margin = new Thickness(0, 0, 6, 0),
        };
        Grid.SetRow(noStatsImageView, 0);
        Grid.SetColumn(noStatsImageView, 1);
        noStatsImageView.SetValue(Automation.UiIdProperty, UiId.UserStatsNoStatsImage);
        noStatsImageView.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEmpty"));
        content.Children.Add(noStatsImageView);

        // The chart has no visibility binding, so it stays in row 1 in both states and is filled
        // from ChartData.
        var chart = new BarChartView
        {
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
        };
        Grid.SetRow(chart, 1);
        Grid.SetColumn(chart, 0);
        Grid.SetColumnSpan(chart, 2);
        chart.SetBinding(BarChartView.ChartProperty, new Binding("ChartData"));
        content.Children.Add(chart);

        // On phones the button container fills the width; on tablets it aligns to the start. Its
        // width is then adjusted by the attached behaviour.
        var buttonContainer = new Grid
        {
            Behaviors = {new DashboardPanelButtonWidthBehavior()},
            HorizontalOptions = new OnIdiom<LayoutOptions>
            {
                Phone = LayoutOptions.Fill,
                Tablet = LayoutOptions.Start
            },
        };
        Grid.SetRow(buttonContainer, 2);
        Grid.SetColumn(buttonContainer, 0);
        Grid.SetColumnSpan(buttonContainer, 2);

        var actionButton = new SimpleButton
        {
            Padding = new Thickness(20, 12),
            HeightRequest = 50,
            HorizontalOptions = LayoutOptions.Fill,
        };
        // The button appears only in the empty state. Its caption and command come from the bound
        // context.
        actionButton.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsEmpty"));
        actionButton.SetBinding(Button.TextProperty, new Binding("ActionTitle"));
        // A dynamic resource keeps the style linked to the "SimpleButtonStyle" key, so replacing
        // that resource later restyles the button.
        actionButton.SetDynamicResource(VisualElement.StyleProperty, "SimpleButtonStyle");
        actionButton.SetBinding(Button.CommandProperty, new Binding("Command"));
        actionButton.SetValue(Automation.UiIdProperty, UiId.UserStatsActionButton);
        buttonContainer.Children.Add(actionButton);
        content.Children.Add(buttonContainer);

        // Only the finished content grid is placed in the panel, and the panel in the root, before
        // the root is returned to the caller.
        panel.Content = content;
        root.Children.Add(panel);
        return root;
    }

    /// <summary>
    /// Evaluates the localisation markup extension directly in code, passing a null service
    /// provider. The as cast yields null if the extension returns something other than a string.
    /// </summary>
    private static string Localize(string key)
    {
        return ((IMarkupExtension)new LocalizedTextExtension {Text = key}).ProvideValue(null) as string;
    }
}
