/*
 * Option list sub-menu: the menu options for a publication model, a command for the selected
 * option, and settable title and author text.
 */
using System.Windows.Input;
using Ralmetra.Shelf.Publication;

namespace Ralmetra.Options.Publication.MainOptionsViews.SubMenu.OptionList
{
    public interface IOptionListViewModel : IPublicationSubMenuViewModel
    {
        IEnumerable<IMenuOption> Options { get; }

        IPublicationModel Model { get; }

        ICommand OptionSelectedCommand { get; }

        string Title { get; set; }

        string Author { get; set; }
    }
}
