/*
 * Declares one removable chip for an active shelf filter; its kind is an Option, so a chip may
 * carry none.
 */
using System.Windows.Input;
using Ralmetra.Mobile.Common.Data;
using Optional;

namespace Ralmetra.Shelf.Filters
{
    public interface IFilterChipModel
    {
        Option<ShelfFilterKind> FilterKind { get; }
        ICommand RemoveFilterCommand { get; }
    }
}
