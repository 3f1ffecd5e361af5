using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Ralmetra.Extensions;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Theme;
using Button = Microsoft.Maui.Controls.Button;
using Label = Microsoft.Maui.Controls.Label;

namespace Ralmetra.ReaderSettings
{
    /// <summary>
    /// One list of the reader settings, bound to an ISettingsListViewModel: its title, the way
    /// back to the main settings, and its values with the chosen one marked; choosing a value
    /// sets it as the list's SelectedItem.
    /// </summary>
    public class SettingsListView : ContentView, IDisposable
    {
        private const string TextColorKey = "SettingsListTextColor";
        private readonly CollectionView _items;

        public SettingsListView()
        {
            Resources[TextColorKey] = LightColors.PrimaryLabelTextColor;

            var back = new Button { Text = "<" };
            back.SetBinding(Button.CommandProperty, new Binding(nameof(ISettingsListViewModel.NavigateToBasicSettingsCommand)));
            var title = TextLabel();
            title.SetBinding(Label.TextProperty, new Binding(nameof(ISettingsListViewModel.Title)));

            _items = new CollectionView
            {
                SelectionMode = SelectionMode.Single,
                ItemTemplate = new DataTemplate(() =>
                {
                    var value = TextLabel();
                    value.SetBinding(Label.TextProperty, new Binding("Text"));
                    var chosen = TextLabel();
                    chosen.Text = "✓";
                    chosen.SetBinding(IsVisibleProperty, new Binding("IsSelected"));
                    return new HorizontalStackLayout { value, chosen };
                })
            };
            _items.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Items"));
            _items.SetBinding(SelectableItemsView.SelectedItemProperty, new Binding("SelectedItem", BindingMode.TwoWay));

            Content = new VerticalStackLayout { new HorizontalStackLayout { back, title }, _items };
        }

        /// <summary>
        /// The list's text takes the colour of the reader's mode.
        /// </summary>
        public void UpdateResources(ViewerMode mode)
        {
            Resources[TextColorKey] = mode switch
            {
                ViewerMode.Night => DarkColors.PrimaryLabelTextColor,
                ViewerMode.Sepia => Constants.Colors.SepiaDark,
                _ => LightColors.PrimaryLabelTextColor
            };
        }

        private static Label TextLabel()
        {
            var label = new Label();
            label.SetDynamicResource(Label.TextColorProperty, TextColorKey);
            return label;
        }

        /// <summary>
        /// Lets go of the list's values before the page is dropped.
        /// </summary>
        public void Dispose()
        {
            _items.RemoveBinding(ItemsView.ItemsSourceProperty);
            _items.RemoveBinding(SelectableItemsView.SelectedItemProperty);
            _items.ItemsSource = null;
            this.TearDown();
        }
    }
}
