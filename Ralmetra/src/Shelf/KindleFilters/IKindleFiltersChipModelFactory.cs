/*
 * Declares how device-shelf filter chips are built from one combined KindleShelfFilterKind value.
 */
using System.Collections.Generic;
using Ralmetra.Mobile.Common.Data;

namespace Ralmetra.Shelf.KindleFilters
{
    public interface IKindleFiltersChipModelFactory
    {
        IEnumerable<IKindleFilterChipModel> BuildChipModels(KindleShelfFilterKind activeFilters);
    }
}
