/*
 * Publication options popup: the main options model, a collection chooser, the current view type,
 * close and appear-animation-end commands, an animation flag and an optional requested sub-menu
 * kind.
 */
using System.Windows.Input;
using Ralmetra.Options.Publication.MainOptionsViews;
using Ralmetra.Options.Publication.MainOptionsViews.SubMenu;
using Optional;

namespace Ralmetra.Options.Publication;

public interface IPublicationOptionsViewModel
{
    IMainPublicationOptionsViewModel MainOptions { get; }

    PublicationOptionsViewType ViewType { get; }

    ICollectionChooseViewModel CollectionChoose { get; }

    ICommand AppearAnimationEndCommand { get; }

    ICommand CloseViewCommand { get; }

    bool IsAnimationEnabled { get; }
    
    Option<PublicationSubMenuKind> RequestedSubMenu { get; }
}
