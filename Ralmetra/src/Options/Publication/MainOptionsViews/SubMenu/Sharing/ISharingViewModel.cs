/*
 * Sharing sub-menu. ShareOptionKind lists six share targets, and each share option is a menu row
 * that carries its kind. The view model offers those options with select and close commands.
 */
using System.Windows.Input;

namespace Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Sharing;

public enum ShareOptionKind
{
    WhatsApp,
    InstagramStories,
    FacebookStories,
    Message,
    CopyLink,
    More
}

public interface IShareOption : IMenuOptionViewModel
{
    ShareOptionKind Kind { get; }
}

public interface ISharingViewModel : IPublicationSubMenuViewModel
{
    ICommand OptionSelectedCommand { get; }

    IEnumerable<IShareOption> Options { get; }
        
    ICommand CloseCommand { get; }
}
