/*
 * Declares the disposable shelf filter sheet: three filter toggles for read, unread and
 * downloaded-only, a close command, and a list of selectable sort orders with a command for
 * choosing one. Owners dispose it when they are done with it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Ralmetra.Controls;
using Ralmetra.Mobile.Common.Data;

namespace Ralmetra.Shelf.Filters
{
    public interface IShelfFilterViewModel : IDisposable
    {
        ICommand CloseCommand { get; }
        ICommand SortOrderSelectedCommand { get; }
        IShelfFilterModel ReadFilter { get; }
        IShelfFilterModel UnreadFilter { get; }
        IShelfFilterModel OnlyDownloadedFilter { get; }
        IEnumerable<SelectableItem<ShelfSortOrder>> SortOrderItems { get; }
    }
}
