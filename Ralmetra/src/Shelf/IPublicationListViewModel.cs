/*
 * Declares a list of publication models with commands for tapping a publication and showing its
 * options, plus flags for whether any exist and whether to show the empty template.
 * IBookshelfViewModel builds on it.
 */
using System.ComponentModel;
using System.Windows.Input;
using Ralmetra.Mobile.UI;
using Ralmetra.Shelf.Publication;
using Ralmetra.ViewModels;

namespace Ralmetra.Shelf
{
    public interface IPublicationListViewModel : ICommonListViewModel, INotifyPropertyChanged
    {
        ExtendedObservableCollection<IPublicationModel> Publications { get; }
        ICommand PublicationTappedCommand { get; }
        ICommand ShowPublicationOptionsCommand { get; }
        bool AreAnyPublications { get; }
        bool ShowEmptyTemplate { get; }
    }
}
