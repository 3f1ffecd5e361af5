/*
 * Declares one removable chip for an active device-shelf filter; its kind is an Option and may be
 * absent.
 */
using System.Windows.Input;
using Ralmetra.Mobile.Common.Data;
using Optional;

namespace Ralmetra.Shelf.KindleFilters
{
    public interface IKindleFilterChipModel
    {
        Option<KindleShelfFilterKind> FilterKind { get; }
        ICommand RemoveFilterCommand { get; }
    }
}
