/*
 * Rating sub-menu with a settable rating, its text, a save command and a CanBeSaved flag.
 */
using System.Windows.Input;

namespace Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Rating;

public interface IRatingViewModel : IPublicationSubMenuViewModel
{
    ICommand SaveCommand { get; }

    int Rating { get; set; }

    string RatingText { get; }

    bool CanBeSaved { get; }
}
