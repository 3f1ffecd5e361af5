/*
 * Extends the sub-menu contract with a title and a sequence of selectable items.
 */
using Ralmetra.Controls;

namespace Ralmetra.Player.Settings
{
    public interface IListSubMenuViewModel : ISubMenuViewModel
    {
        string Title
        {
            get;
        }

        IEnumerable<ISelectableItem> PossibleValues
        {
            get;
        }
    }
}
