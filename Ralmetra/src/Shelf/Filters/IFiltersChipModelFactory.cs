/*
 * Declares how chips are built from the active filters, passed as one ShelfFilterKind value.
 */
using System.Collections.Generic;
using Ralmetra.Mobile.Common.Data;

namespace Ralmetra.Shelf.Filters
{
    public interface IFiltersChipModelFactory
    {
        IEnumerable<IFilterChipModel> BuildChipModels(ShelfFilterKind activeFilters);
    }
}
