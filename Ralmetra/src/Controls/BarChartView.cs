using Microsoft.Maui;
using Microsoft.Maui.Controls;
using AppTheme = Ralmetra.Theme.AppTheme;

namespace Ralmetra.Controls;

/// <summary>
/// Draws a BarChart: a column per entry, in order, each a bar whose height is its value's share
/// of the chart's highest value, with the entry's label under it. A chart with no value above
/// zero shows its bars' places in the disabled chart color.
/// </summary>
public class BarChartView : Grid
{
    public static readonly BindableProperty ChartProperty =
        BindableProperty.Create(nameof(Chart), typeof(BarChart), typeof(BarChartView), null,
            propertyChanged: (b, _, _) => ((BarChartView)b).Build());

    private const double EmptyBarShare = 0.05;

    public BarChart Chart
    {
        get => (BarChart)GetValue(ChartProperty);
        set => SetValue(ChartProperty, value);
    }

    private void Build()
    {
        Children.Clear();
        ColumnDefinitions.Clear();
        ColumnSpacing = 6;
        if (Chart == null)
        {
            return;
        }

        var hasValues = Chart.MaxValue > 0;
        for (var column = 0; column < Chart.Entries.Count; column++)
        {
            var entry = Chart.Entries[column];
            var share = hasValues ? entry.Value / Chart.MaxValue : EmptyBarShare;
            var bar = new BoxView
            {
                CornerRadius = 2,
                Color = hasValues ? Constants.Colors.RalmetraGreen : AppTheme.Current.StatsPanelDisabledChartColor,
            };
            var label = new Label
            {
                Text = entry.Label,
                FontSize = 10,
                HorizontalTextAlignment = TextAlignment.Center,
                TextColor = AppTheme.Current.StatsPanelTextColor,
            };
            var cell = new Grid
            {
                RowSpacing = 2,
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1 - share, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(share, GridUnitType.Star) },
                    new RowDefinition { Height = GridLength.Auto },
                },
            };
            cell.Add(bar, 0, 1);
            cell.Add(label, 0, 2);
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            this.Add(cell, column, 0);
        }
    }
}
