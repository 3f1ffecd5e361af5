/*
 * Collection picker for one publication that raises property-change notifications. It holds an
 * observable collection of collection models, a tap command for picking one, and an add command
 * with a new-collection name editor. It also exposes a flag for whether any collections exist and
 * a close command, and shares list behaviour through ICommonListViewModel.
 */
using System.ComponentModel;
using System.Windows.Input;
using Ralmetra.Dialogs;
using Ralmetra.Dialogs.Results;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.UI;
using Ralmetra.Shelf;
using Ralmetra.Shelf.Collection;
using Ralmetra.ViewModels;
using Optional;

namespace Ralmetra.Options.Publication;

public interface ICollectionChooseViewModel : ICommonListViewModel, INotifyPropertyChanged
{
    public IPublication Publication { get; }

    public ExtendedObservableCollection<ICollectionModel> Collections { get; }

    public ICommand CollectionTappedCommand { get; }

    public ICommand AddCollectionCommand { get; }

    public bool AreAnyCollections { get; }

    public ICommand OnCloseCommand { get; }

    ICollectionNameEditModel NewCollectionModel { get; }
}
