/*
 * Declares one shelf filter toggle with settable IsActive and CanBeChanged, bindable through
 * INotifyPropertyChanged.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace Ralmetra.Shelf.Filters
{
    public interface IShelfFilterModel
        : INotifyPropertyChanged
    {
        public bool IsActive { get; set; }
        public bool CanBeChanged { get; set; }
        ICommand IsActiveChangedCommand { get; }
    }
}
