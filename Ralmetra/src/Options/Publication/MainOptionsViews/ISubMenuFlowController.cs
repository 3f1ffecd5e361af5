/*
 * Sub-menu flow: from a source kind, it moves to the next sub-menu or returns which kind comes
 * next as an Option. The controller also builds the sub-menus for a publication model from an
 * initial kind and a source view name, and maps a kind to its index.
 */
using Optional;

namespace Ralmetra.Options.Publication.MainOptionsViews;

public interface ISubMenuFlow
{
    void NextSubMenu(SubMenu.PublicationSubMenuKind source);
    Option<SubMenu.PublicationSubMenuKind> HasNextSubMenu(SubMenu.PublicationSubMenuKind source);
}
    
public interface ISubMenuFlowController : ISubMenuFlow
{
    IEnumerable<SubMenu.IPublicationSubMenuViewModel> CreateSubMenus(SubMenu.PublicationSubMenuKind initialKind, Shelf.Publication.IPublicationModel model, string fromView);
    int IndexForSubMenu(SubMenu.PublicationSubMenuKind kind);
}
