/*
 * Declares the device shelf's publication list as an ExtendedObservableCollection of tile models,
 * with HasPublications for the empty case and a tap command.
 */
using System.ComponentModel;
using System.Windows.Input;
using Ralmetra.Mobile.UI;
using Ralmetra.Shelf.Kindle.Publication;

namespace Ralmetra.Shelf.Kindle
{
    public interface IKindlePublicationListViewModel: IKindleCommonListViewModel, INotifyPropertyChanged
    {
        bool HasPublications { get; }
        ExtendedObservableCollection<IKindlePublicationModel> Publications { get; }
        ICommand PublicationTappedCommand { get; }
    }
}
