using System.Collections.Generic;
using System.Linq;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.IoC;
using Optional;

namespace Ralmetra.Shelf.Filters;

/// <summary>
/// Builds one chip per filter that narrows the shelf (reading state when only one of Read and
/// Unread is set, OnlyDownloaded), followed by the reset chip; no chips when nothing narrows it.
/// </summary>
public class FiltersChipModelFactory : IFiltersChipModelFactory
{
    private Option<ShelfFilterKind> _lastActiveFilters = Optional.Option.None<ShelfFilterKind>();
    private List<IFilterChipModel> _lastChips = new List<IFilterChipModel>();

    public IEnumerable<IFilterChipModel> BuildChipModels(ShelfFilterKind activeFilters)
    {
        // The same list instance is returned while the active flags are unchanged.
        if (_lastActiveFilters.Contains(activeFilters))
        {
            return _lastChips;
        }

        _lastActiveFilters = Optional.Option.Some(activeFilters);
        var narrowing = NarrowingFilters(activeFilters).ToList();
        var chips = narrowing
            .Select(filter => IoCContainer.Instance.Resolve<IFilterChipModel, ShelfFilterKind>(filter))
            .ToList();
        if (chips.Any())
        {
            chips.Add(IoCContainer.Instance.Resolve<IFilterChipModel>());
        }

        _lastChips = chips;
        return _lastChips;
    }

    private static IEnumerable<ShelfFilterKind> NarrowingFilters(ShelfFilterKind activeFilters)
    {
        var read = activeFilters.HasFlag(ShelfFilterKind.Read);
        if (read != activeFilters.HasFlag(ShelfFilterKind.Unread))
        {
            yield return read ? ShelfFilterKind.Read : ShelfFilterKind.Unread;
        }

        if (activeFilters.HasFlag(ShelfFilterKind.OnlyDownloaded))
        {
            yield return ShelfFilterKind.OnlyDownloaded;
        }
    }
}
