/*
 * Routes bookshelf toolbar and filter-chip events to the view model. A tapped chip becomes a
 * filter click, or is removed if it is a removable sorting chip. A chip selection change is split
 * into a removal, taken from the previous selection, and a sort request, taken from the current
 * one. Closing the toolbar leaves edit mode.
 */
using Ralmetra.Mobile.Book.Data;
using Ralmetra.Mobile.Book.ViewModel;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Analytics;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Localization;
using Ralmetra.Shelf.Filters;
using Ralmetra.Shelf.HelperClasses;
using Ralmetra.Shelf.OnBoarding;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Ralmetra.Mobile.Common.Mvvm.ViewModel;
using Ralmetra.Mobile.Domain.Synchronization;
using Ralmetra.Mobile.Reading;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using Optional;
using WebView = Ralmetra.Mobile.Common.Misc.WebView;

namespace Ralmetra.Shelf;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class BookshelfView : ContentView, IBookshelfOnBoardingTarget, IDisposable
{
    private void FilterChipsControl_OnChipTapped(object? sender, FilterChip e)
    {
        // A null ChipModel makes this comparison fail, so such chips are also handled as filter
        // clicks.
        if (e.ChipModel?.IsSorting != true)
        {
            _viewModel.ClickFilter(e);   
            return;
        }
        // Sorting chips that are not removable or lack a ParameterName are ignored. Otherwise the
        // chip model is sent together with its own remove command.
        if(e.ChipModel is { IsRemovable: true, ParameterName: not null} chipModel)
            _viewModel.RemoveActiveFiltersCommand.Execute(new(chipModel, chipModel.RemoveFilterCommand));
    }

    private void BookshelfToolbar_OnStateChanged(object? sender, ToolbarStateType e)
    {
    }

    private void OnChipsSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        static (ICommand, bool) FilterToUnwrap(IFilterChipModel a) => a is { }
            ? (a.RemoveFilterCommand, true)
            : default;

        static object? EmptyToNull(IFilterChipModel e) => e;

        static (IFilterChipModel, bool) UnwrapFilter(IFilterChipModel a) => (a, true);
        static (Option<ShelfFilterKind>, bool) UnwrapFilterKind(IFilterChipModel a) => a is { } ?
            (a.FilterKind, true) : default;
        
        // Takes the RemoveFilterCommand of the first previously selected chip. OfType already
        // drops nulls, so the flag is always true, and the result is null only when there was no
        // previous chip or its command is null.
        var removedCommand = e.PreviousSelection.OfType<IFilterChipModel>().Select(FilterToUnwrap)
            .Where(static a => a is { Item2: true })
            .Select(static a => a.Item1).FirstOrDefault();

        // Gives the filter kind of the first previous chip, or an empty Option if there is none.
        // The next statement runs the same chain over the current selection.
        var removedFilter = e.PreviousSelection.OfType<IFilterChipModel>().Select(EmptyToNull)
            .Where(a => a is not null)
            .Select(a => UnwrapFilter((IFilterChipModel)a!))
            .Where(static a => a is { Item2: true })
            .Select(static (a) => UnwrapFilterKind(a.Item1))
            .Where(static a => a is { Item2: true })
            .Select(static (a) => a.Item1).FirstOrDefault();

        var sortCommand = e.CurrentSelection.OfType<IFilterChipModel>().Select(EmptyToNull)
            .Where(a => a is not null)
            .Select(a => UnwrapFilter((IFilterChipModel)a!))
            .Where(static a => a is { Item2: true })
            .Select(static (a) => UnwrapFilterKind(a.Item1))
            .Where(static a => a is { Item2: true })
            .Select(static (a) => a.Item1).FirstOrDefault();

        if (removedCommand is not null)
        {
            // Clearing runs before the removal command is sent. A removal with no newly selected
            // filter kind then returns without a sort request.
            _viewModel.ClearSortingOrFilterCommand.Execute(null);
            _viewModel.RemoveActiveFiltersCommand.Execute(new(removedFilter, removedCommand));
            
            if (sortCommand is { HasValue: false })
                return;
        }

        // Also runs after a removal when another chip was selected; if no current chip has a filter kind, sortCommand
        // is the default Option and no sort command is sent.
        if (sortCommand is { HasValue: true })
            _viewModel.SortBooksCommand.Execute(sortCommand.Match(
                some: v => v, none: () => ShelfFilterKind.Recent));
    }

    private void BookshelfToolbar_OnClosed(object? sender, EventArgs e)
    {
        // Closing the toolbar sets IsEditMode to false and calls ToggleView only while in edit
        // mode. Otherwise it does nothing.
        if (_isEdit)
        {
            _vm.IsEditMode = false;
            ToggleView();
        }
    }
}
