/*
 * Main publication options model. It holds the publication model, its sub-menu view models, the
 * current sub-menu kind and CurrentSubMenuIndex, and a Clear call. It also takes Prism navigation
 * callbacks.
 */
using System.ComponentModel;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu;
using Ralmetra.ViewModels;
using Ralmetra.Shelf.Publication;
using Prism.Navigation;

namespace Ralmetra.Options.Publication.MainOptionsViews;

public interface IMainPublicationOptionsViewModel : IViewModelBase, INotifyPropertyChanged, INavigationAware
{
    void Clear();
        
    IPublicationModel Model { get; }

    IEnumerable<IPublicationSubMenuViewModel> SubMenus { get; }

    PublicationSubMenuKind SubMenuKind { get; }
    
    int CurrentSubMenuIndex { get; }
}
