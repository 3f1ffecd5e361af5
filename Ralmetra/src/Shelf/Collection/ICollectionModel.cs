/*
 * Declares a bindable tile for one shelf: its publication count, cover addresses and a selection
 * flag. OnCoversChanged lets callers signal that Covers should be read again.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Ralmetra.Mobile.Db.Shelves;

namespace Ralmetra.Shelf.Collection
{
    public interface ICollectionModel : INotifyPropertyChanged
    {
        IShelf Shelf { get; }
        int PublicationsCount { get; }
        IEnumerable<string> Covers { get; }
        void OnCoversChanged();
        bool IsSelected { get; }
        void ToggleSelection();
    }
}
