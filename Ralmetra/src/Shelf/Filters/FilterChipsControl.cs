using System;
using System.Collections;
using System.Linq;
using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Ralmetra.Shelf.Filters
{
    /// <summary>
    /// The row of active filter chips over the shelf: one chip per filter (named after its kind) and
    /// the reset chip (no kind). A tapped chip goes to TappedCommand, then to Tapped.
    /// </summary>
    public class FilterChipsControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(FilterChipsControl),
            propertyChanged: (bindable, _, _) => ((FilterChipsControl)bindable).Build());

        public static readonly BindableProperty TappedCommandProperty = BindableProperty.Create(nameof(TappedCommand), typeof(ICommand), typeof(FilterChipsControl));

        /// <summary>
        /// The reset chip's text: a cross, for "no filters".
        /// </summary>
        private const string ResetChipText = "\u2715";

        private readonly HorizontalStackLayout _row = new HorizontalStackLayout { Spacing = 6, Padding = new Thickness(12, 0) };

        public FilterChipsControl()
        {
            Content = new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = _row };
        }

        public event EventHandler<IFilterChipModel> Tapped;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public ICommand TappedCommand
        {
            get => (ICommand)GetValue(TappedCommandProperty);
            set => SetValue(TappedCommandProperty, value);
        }

        private void Build()
        {
            _row.Children.Clear();
            foreach (var chip in ItemsSource?.OfType<IFilterChipModel>() ?? Enumerable.Empty<IFilterChipModel>())
            {
                var button = new Button
                {
                    Text = chip.FilterKind.Match(kind => kind.ToString(), () => ResetChipText),
                    CornerRadius = 16,
                    Padding = new Thickness(12, 4),
                    BindingContext = chip,
                };
                button.Clicked += (_, _) => OnChipTapped(chip);
                _row.Children.Add(button);
            }
        }

        private void OnChipTapped(IFilterChipModel chip)
        {
            if (TappedCommand?.CanExecute(chip) == true)
            {
                TappedCommand.Execute(chip);
            }

            Tapped?.Invoke(this, chip);
        }
    }
}
