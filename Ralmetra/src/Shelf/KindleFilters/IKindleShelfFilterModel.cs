/*
 * Declares one device-shelf filter toggle, shaped like IShelfFilterModel and bindable through
 * INotifyPropertyChanged.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace Ralmetra.Shelf.KindleFilters
{
    public interface IKindleShelfFilterModel
        : INotifyPropertyChanged
    {
        public bool IsActive { get; set; }
        public bool CanBeChanged { get; set; }
        ICommand IsActiveChangedCommand { get; }
    }
}
