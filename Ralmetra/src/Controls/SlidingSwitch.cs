using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Optional;
using Optional.Collections;

namespace Ralmetra.Controls;

/// <summary>
/// A row of choices (ISelectableItem titles) with a bar under the selected one; a tapped choice is
/// reported through Tapped, and the owner selects it. A value dragged onto the switch is carried in
/// the drag's data under the DataType name (ItemFor finds the choice holding it).
/// </summary>
public class SlidingSwitch : ContentView
{
    public static readonly BindableProperty ItemsProperty = BindableProperty.Create(nameof(Items), typeof(IEnumerable), typeof(SlidingSwitch),
        propertyChanged: (bindable, oldValue, newValue) => ((SlidingSwitch)bindable).OnItemsChanged((IEnumerable)oldValue, (IEnumerable)newValue));

    public static readonly BindableProperty ItemPaddingProperty = BindableProperty.Create(nameof(ItemPadding), typeof(Thickness), typeof(SlidingSwitch), new Thickness(12, 6),
        propertyChanged: (bindable, _, _) => ((SlidingSwitch)bindable).Build());

    public static readonly BindableProperty DataTypeProperty = BindableProperty.Create(nameof(DataType), typeof(string), typeof(SlidingSwitch), string.Empty);

    private readonly HorizontalStackLayout _row = new HorizontalStackLayout { Spacing = 0 };

    public SlidingSwitch()
    {
        Content = _row;
    }

    public event EventHandler<ISelectableItem> Tapped;

    public IEnumerable Items
    {
        get => (IEnumerable)GetValue(ItemsProperty);
        set => SetValue(ItemsProperty, value);
    }

    public Thickness ItemPadding
    {
        get => (Thickness)GetValue(ItemPaddingProperty);
        set => SetValue(ItemPaddingProperty, value);
    }

    public string DataType
    {
        get => (string)GetValue(DataTypeProperty);
        set => SetValue(DataTypeProperty, value);
    }

    /// <summary>
    /// The choice whose value the dropped data carries under DataType, if any.
    /// </summary>
    public Option<ISelectableItem> ItemFor(DataPackageView data)
    {
        if (data == null || string.IsNullOrEmpty(DataType) || !data.Properties.ContainsKey(DataType))
        {
            return Option.None<ISelectableItem>();
        }

        var value = data.Properties[DataType];
        return SelectableItems.FirstOrNone(item => item.GetValue<object>().Exists(itemValue => Equals(itemValue, value)));
    }

    private System.Collections.Generic.IEnumerable<ISelectableItem> SelectableItems => Items?.OfType<ISelectableItem>() ?? Enumerable.Empty<ISelectableItem>();

    private void OnItemsChanged(IEnumerable oldItems, IEnumerable newItems)
    {
        if (oldItems is INotifyCollectionChanged oldCollection)
        {
            oldCollection.CollectionChanged -= OnCollectionChanged;
        }

        if (newItems is INotifyCollectionChanged newCollection)
        {
            newCollection.CollectionChanged += OnCollectionChanged;
        }

        Build();
    }

    private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Build();

    private void Build()
    {
        foreach (var cell in _row.Children.OfType<BindableObject>())
        {
            if (cell.BindingContext is INotifyPropertyChanged item)
            {
                item.PropertyChanged -= OnItemPropertyChanged;
            }
        }

        _row.Children.Clear();
        foreach (var item in SelectableItems)
        {
            var title = new Label { Text = item.Title, Padding = ItemPadding, HorizontalTextAlignment = TextAlignment.Center };
            var bar = new BoxView { HeightRequest = 2, Color = Constants.Colors.RalmetraLightGray };
            var cell = new VerticalStackLayout { Spacing = 0, BindingContext = item, Children = { title, bar } };
            var tap = new TapGestureRecognizer();
            tap.Tapped += (_, _) => Tapped?.Invoke(this, item);
            cell.GestureRecognizers.Add(tap);
            item.PropertyChanged += OnItemPropertyChanged;
            _row.Children.Add(cell);
            ShowSelection(cell, item);
        }
    }

    private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(ISelectableItem.IsSelected))
        {
            return;
        }

        foreach (var cell in _row.Children.OfType<VerticalStackLayout>().Where(cell => ReferenceEquals(cell.BindingContext, sender)))
        {
            ShowSelection(cell, (ISelectableItem)sender);
        }
    }

    private static void ShowSelection(VerticalStackLayout cell, ISelectableItem item)
    {
        ((Label)cell.Children[0]).FontAttributes = item.IsSelected ? FontAttributes.Bold : FontAttributes.None;
        ((BoxView)cell.Children[1]).Opacity = item.IsSelected ? 1 : 0;
    }
}
