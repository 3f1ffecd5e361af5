using System.Collections;
using System.Linq;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Ralmetra.Controls;

/// <summary>
/// A row of tabs, one made from TabTemplate for each item of Tabs (the item its BindingContext),
/// TabSpacing apart; a tap on a tab runs TabSelectedCommand with its item. The tab at
/// SelectedIndex is selected and, with UnderlineSelectedTab, underlined in UnderlineColor,
/// UnderlineHeight high. The row fills the width with FillEntireDeviceWidth, else starts at the
/// left, or stands in the middle with CenterContent.
/// </summary>
public class TabHostView : ContentView
{
    public static readonly BindableProperty TabsProperty =
        BindableProperty.Create(nameof(Tabs), typeof(IEnumerable), typeof(TabHostView), null, propertyChanged: (bindable, _, _) => ((TabHostView)bindable).BuildTabs());

    public static readonly BindableProperty SelectedIndexProperty =
        BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(TabHostView), 0, propertyChanged: (bindable, _, _) => ((TabHostView)bindable).ShowSelected());

    public static readonly BindableProperty TabSelectedCommandProperty =
        BindableProperty.Create(nameof(TabSelectedCommand), typeof(ICommand), typeof(TabHostView));

    public static readonly BindableProperty UnderlineHeightProperty =
        BindableProperty.Create(nameof(UnderlineHeight), typeof(double), typeof(TabHostView), 2d, propertyChanged: (bindable, _, _) => ((TabHostView)bindable).ShowSelected());

    public static readonly BindableProperty UnderlineColorProperty =
        BindableProperty.Create(nameof(UnderlineColor), typeof(Color), typeof(TabHostView), null, propertyChanged: (bindable, _, _) => ((TabHostView)bindable).ShowSelected());

    public static readonly BindableProperty UnderlineSelectedTabProperty =
        BindableProperty.Create(nameof(UnderlineSelectedTab), typeof(bool), typeof(TabHostView), false, propertyChanged: (bindable, _, _) => ((TabHostView)bindable).ShowSelected());

    private readonly HorizontalStackLayout _row = new HorizontalStackLayout();
    private DataTemplate _tabTemplate;
    private bool _fillEntireDeviceWidth;
    private bool _centerContent;

    public TabHostView()
    {
        Content = _row;
    }

    public IEnumerable Tabs
    {
        get => (IEnumerable)GetValue(TabsProperty);
        set => SetValue(TabsProperty, value);
    }

    public int SelectedIndex
    {
        get => (int)GetValue(SelectedIndexProperty);
        set => SetValue(SelectedIndexProperty, value);
    }

    public ICommand TabSelectedCommand
    {
        get => (ICommand)GetValue(TabSelectedCommandProperty);
        set => SetValue(TabSelectedCommandProperty, value);
    }

    public double UnderlineHeight
    {
        get => (double)GetValue(UnderlineHeightProperty);
        set => SetValue(UnderlineHeightProperty, value);
    }

    public Color UnderlineColor
    {
        get => (Color)GetValue(UnderlineColorProperty);
        set => SetValue(UnderlineColorProperty, value);
    }

    public bool UnderlineSelectedTab
    {
        get => (bool)GetValue(UnderlineSelectedTabProperty);
        set => SetValue(UnderlineSelectedTabProperty, value);
    }

    public DataTemplate TabTemplate
    {
        get => _tabTemplate;
        set
        {
            _tabTemplate = value;
            BuildTabs();
        }
    }

    public double TabSpacing
    {
        get => _row.Spacing;
        set => _row.Spacing = value;
    }

    public bool FillEntireDeviceWidth
    {
        get => _fillEntireDeviceWidth;
        set
        {
            _fillEntireDeviceWidth = value;
            PlaceRow();
        }
    }

    public bool CenterContent
    {
        get => _centerContent;
        set
        {
            _centerContent = value;
            PlaceRow();
        }
    }

    private void PlaceRow() =>
        _row.HorizontalOptions = FillEntireDeviceWidth ? LayoutOptions.Fill : CenterContent ? LayoutOptions.Center : LayoutOptions.Start;

    private void BuildTabs()
    {
        _row.Children.Clear();
        if (Tabs == null || TabTemplate == null)
        {
            return;
        }

        foreach (var item in Tabs)
        {
            var tab = (View)TabTemplate.CreateContent();
            tab.BindingContext = item;
            var tap = new TapGestureRecognizer();
            tap.Tapped += (_, _) =>
            {
                if (TabSelectedCommand?.CanExecute(item) == true)
                {
                    TabSelectedCommand.Execute(item);
                }
            };
            tab.GestureRecognizers.Add(tap);
            var underline = new BoxView();
            _row.Children.Add(new VerticalStackLayout { tab, underline });
        }

        ShowSelected();
    }

    private void ShowSelected()
    {
        var index = 0;
        foreach (var column in _row.Children.OfType<VerticalStackLayout>())
        {
            var selected = index++ == SelectedIndex;
            if (column.Children[0] is TabItem tab)
            {
                tab.IsSelected = selected;
            }

            var underline = (BoxView)column.Children[1];
            underline.HeightRequest = UnderlineHeight;
            underline.Color = UnderlineColor;
            underline.IsVisible = selected && UnderlineSelectedTab;
        }
    }
}
