/*
 * Review sub-menu with editable review text, action and skip commands, and a view state.
 */
using System.Windows.Input;

namespace Ralmetra.Options.Publication.MainOptionsViews.SubMenu.Review;

public interface IReviewViewModel : IPublicationSubMenuViewModel
{
    ICommand ActionCommand { get; }

    ICommand SkipCommand { get; }

    string ReviewText { get; set; }

    ReviewViewState ViewState { get; }
}
