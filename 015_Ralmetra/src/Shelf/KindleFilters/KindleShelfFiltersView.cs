using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Ralmetra.Controls;
using Ralmetra.Controls.Animations;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Localization;
using Ralmetra.Shelf.Filters;
using Colors = Ralmetra.Constants.Colors;

namespace Ralmetra.Shelf.KindleFilters;

/// <summary>
/// The Kindle shelf's filter sheet, bound to an IKindleShelfFiltersViewModel: a row per device
/// filter (a tap toggles it while it can be changed, its switch shows whether it is on) and a close
/// button. A background tap asks the view model to close the sheet too; the dialog service closes
/// it on that request.
/// </summary>
public class KindleShelfFiltersView : RalmetraPopupPage
{
    public KindleShelfFiltersView(IKindleShelfFiltersViewModel viewModel)
    {
        BackgroundColor = Colors.Black50Transparent;
        Animation = new RalmetraPopupFadeAnimation { TargetBackgroundColor = Colors.Black50Transparent };
        CloseWhenBackgroundIsClicked = false;
        BindingContext = viewModel;
        SetBinding(BackgroundClickedCommandProperty, new Binding(nameof(IKindleShelfFiltersViewModel.CloseCommand)));

        var rows = new VerticalStackLayout { Padding = new Thickness(16), BackgroundColor = Microsoft.Maui.Graphics.Colors.White, VerticalOptions = LayoutOptions.End };
        rows.Add(FilterRow(nameof(KindleShelfFilterKind.New), viewModel.NewFilter));
        rows.Add(FilterRow(nameof(KindleShelfFilterKind.RemovedFromDevice), viewModel.RemovedFromDeviceFilter));
        rows.Add(FilterRow(nameof(KindleShelfFilterKind.LoadedOnDevice), viewModel.LoadedOnDeviceFilter));
        rows.Add(FilterRow(nameof(KindleShelfFilterKind.InPreparing), viewModel.InPreparingFilter));
        var close = new Button { Text = StringResources.close };
        close.SetBinding(Button.CommandProperty, new Binding(nameof(IKindleShelfFiltersViewModel.CloseCommand)));
        rows.Add(close);
        Content = rows;
    }

    private static View FilterRow(string title, IKindleShelfFilterModel filter) =>
        ShelfFiltersView.Row(title, nameof(IKindleShelfFilterModel.IsActive), filter.IsActiveChangedCommand, null, filter);
}
