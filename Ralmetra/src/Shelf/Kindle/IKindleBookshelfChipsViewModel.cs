/*
 * Declares the disposable chip row for active device-shelf filters. UpdateChips takes the active
 * filters as one KindleShelfFilterKind value, and CanShowChips controls whether the row is
 * visible.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Shelf.KindleFilters;

namespace Ralmetra.Shelf.Kindle
{
    public interface IKindleBookshelfChipsViewModel : IDisposable
    {
        IEnumerable<IKindleFilterChipModel> FilterChips { get; }
        bool CanShowChips { get; }
        void UpdateChips(KindleShelfFilterKind activeFilters);
    }
}
