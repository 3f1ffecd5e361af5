using Microsoft.Maui.Controls;
using Ralmetra.Controls;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Shelf.Filters;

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
        ShelfFiltersView.Fill(this, viewModel, nameof(IKindleShelfFiltersViewModel.CloseCommand), new[]
        {
            FilterRow(nameof(KindleShelfFilterKind.New), viewModel.NewFilter),
            FilterRow(nameof(KindleShelfFilterKind.RemovedFromDevice), viewModel.RemovedFromDeviceFilter),
            FilterRow(nameof(KindleShelfFilterKind.LoadedOnDevice), viewModel.LoadedOnDeviceFilter),
            FilterRow(nameof(KindleShelfFilterKind.InPreparing), viewModel.InPreparingFilter),
        });
    }

    private static View FilterRow(string title, IKindleShelfFilterModel filter) =>
        ShelfFiltersView.Row(title, nameof(IKindleShelfFilterModel.IsActive), filter.IsActiveChangedCommand, null, filter);
}
