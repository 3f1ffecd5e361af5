/*
 * Supplies the view objects for app-specific dialogs. Views that yield a value are typed
 * IDialogViewWithResult with the matching result type, and the welcome dialogs come as a sequence
 * for the current app version.
 */
using System.Collections.Generic;
using Ralmetra.Mobile.Dialogs;

namespace Ralmetra.Mobile.Common.Dialogs
{
    public interface IDialogViewProvider
    {
        IDialogView UpdateToLectorDialogView
        {
            get;
        }

        IDialogView AudiobooksHowToDialogView();

        IEnumerable<IDialogView> WelcomeDialogForCurrentAppVersion
        {
            get;
        }

        IDialogViewWithResult<PositionChooseDialogResult> PositionChooseDialogView(string title, IEnumerable<PositionChooseDialogItem> items);

        /// <summary>
        /// The checkbox text defaults to null.
        /// </summary>
        IDialogViewWithResult<ButtonsDescriptionsDialogResult> ButtonsDescriptionDialogView(
            IEnumerable<ButtonOptionItem> items, string checkboxText = null);

        IDialogViewWithResult<TutorialDialogResult> CollectionsTutorialDialogView();
        
        IDialogViewWithResult<UserRatingDialogResult> UserRatingDialogView(string imageUrl, int previousUserRating);

        IDialogViewWithResult<TutorialDialogResult> UserRatingTutorialDialogView();
    }
}
