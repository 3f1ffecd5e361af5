using System.Windows.Input;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Ralmetra.Controls;
using Ralmetra.Controls.Animations;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Localization;
using Colors = Ralmetra.Constants.Colors;
using Switch = Microsoft.Maui.Controls.Switch;

namespace Ralmetra.Shelf.Filters;

/// <summary>
/// The shelf's filter and sort sheet, bound to an IShelfFilterViewModel: a row per filter (a tap
/// toggles it while it can be changed, its switch shows whether it is on), a row per sort order
/// (a tap picks it, its switch shows the chosen one) and a close button. A background tap asks the
/// view model to close the sheet too; the dialog service closes it on that request.
/// </summary>
public class ShelfFiltersView : RalmetraPopupPage
{
    public ShelfFiltersView(IShelfFilterViewModel viewModel)
    {
        var rows = new List<View>
        {
            FilterRow(nameof(ShelfFilterKind.Read), viewModel.ReadFilter),
            FilterRow(nameof(ShelfFilterKind.Unread), viewModel.UnreadFilter),
            FilterRow(nameof(ShelfFilterKind.OnlyDownloaded), viewModel.OnlyDownloadedFilter),
        };
        rows.AddRange(viewModel.SortOrderItems.Select(item =>
            Row(item.Title, nameof(SelectableItem<ShelfSortOrder>.IsSelected), viewModel.SortOrderSelectedCommand, item, item)));
        Fill(this, viewModel, nameof(IShelfFilterViewModel.CloseCommand), rows);
    }

    /// <summary>
    /// A filter sheet's page over its view model: the rows and a close button at the bottom, a
    /// background tap running the view model's close command as the close button does.
    /// </summary>
    internal static void Fill(RalmetraPopupPage page, object viewModel, string closeCommand, IEnumerable<View> rows)
    {
        page.BackgroundColor = Colors.Black50Transparent;
        page.Animation = new RalmetraPopupFadeAnimation { TargetBackgroundColor = Colors.Black50Transparent };
        page.CloseWhenBackgroundIsClicked = false;
        page.BindingContext = viewModel;
        page.SetBinding(BackgroundClickedCommandProperty, new Binding(closeCommand));

        var stack = new VerticalStackLayout { Padding = new Thickness(16), BackgroundColor = Microsoft.Maui.Graphics.Colors.White, VerticalOptions = LayoutOptions.End };
        foreach (var row in rows)
        {
            stack.Add(row);
        }

        var close = new Button { Text = StringResources.close };
        close.SetBinding(Button.CommandProperty, new Binding(closeCommand));
        stack.Add(close);
        page.Content = stack;
    }

    private static View FilterRow(string title, IShelfFilterModel filter) =>
        Row(title, nameof(IShelfFilterModel.IsActive), filter.IsActiveChangedCommand, null, filter);

    /// <summary>
    /// A switch that only shows the state (the view model changes it) and a button that runs the
    /// command; the command's CanExecute enables the button.
    /// </summary>
    internal static View Row(string title, string isOnProperty, ICommand command, object parameter, object source)
    {
        var shown = new Switch { InputTransparent = true };
        shown.SetBinding(Switch.IsToggledProperty, new Binding(isOnProperty, BindingMode.OneWay, source: source));
        var button = new Button { Text = title, Command = command, CommandParameter = parameter, HorizontalOptions = LayoutOptions.Fill };
        return new HorizontalStackLayout { shown, button };
    }
}
