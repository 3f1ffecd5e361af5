/*
 * Turns the active Kindle shelf filter flags into a chip list and caches it per flag value, so a
 * repeated value returns the same list instance. All four filters active gives no chips. Otherwise
 * there is one chip per active flag, followed by one kindless chip that restores defaults.
 */
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Shelf.KindleFilters;

public class KindleFiltersChipModelFactory : IKindleFiltersChipModelFactory
{
    public IEnumerable<IKindleFilterChipModel> BuildChipModels(KindleShelfFilterKind activeFilters)
    {
        // The cache starts at AllFilters with an empty list, so a first call with all filters
        // returns that list without building anything.
        if(_lastActiveFilter == activeFilters)
        {
            return _lastChips;
        }

        _lastActiveFilter = activeFilters;
        if(activeFilters == AllFilters)
        {
            _lastChips = Enumerable.Empty<IKindleFilterChipModel>()
                .ToList();

            return _lastChips;
        }

        // This is true when all four flags are set alongside other bits, which are values unequal
        // to AllFilters. The per-flag chips are then suppressed, leaving only the trailing reset
        // chip.
        var areDefaultFiltersActive = activeFilters.HasFlag(KindleShelfFilterKind.Purchased)
            && activeFilters.HasFlag(KindleShelfFilterKind.Ebooks) 
            && activeFilters.HasFlag(KindleShelfFilterKind.Audiobooks)
            && activeFilters.HasFlag(KindleShelfFilterKind.Filename);

        // One chip is resolved from the container for each enum value whose flag is set, passing
        // that kind to the chip.
        var chips = EnumUtils.ToCollection<KindleShelfFilterKind>()
            .Where(filter => !areDefaultFiltersActive && activeFilters.HasFlag(filter))
            .Select(filter => IoCContainer.Instance.Resolve<IKindleFilterChipModel, KindleShelfFilterKind>(filter))
            .ToList();

        // Non-empty results always end with this kindless chip.
        chips.Add(IoCContainer.Instance.Resolve<IKindleFilterChipModel>());
        _lastChips = chips.ToList();
        return _lastChips;
    }

    private const KindleShelfFilterKind AllFilters = KindleShelfFilterKind.Purchased
        | KindleShelfFilterKind.Audiobooks
        | KindleShelfFilterKind.Ebooks
        | KindleShelfFilterKind.Filename;

    private KindleShelfFilterKind _lastActiveFilter = AllFilters;
    private List<IKindleFilterChipModel> _lastChips = new List<IKindleFilterChipModel>();
}
