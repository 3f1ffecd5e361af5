/*
 * Extends the general dialog service with app-specific dialogs. Each is shown by a call that
 * returns an observable of that dialog's result, and the position chooser also has an explicit
 * hide call. TutorialDialogResult is the close or remind-later outcome returned by the tutorial
 * dialogs.
 */
using Ralmetra.Mobile.Dialogs;
using System;
using System.Collections.Generic;

namespace Ralmetra.Mobile.Common.Dialogs
{
    public interface IRalmetraDialogService : IDialogService
    {
        IObservable<DialogResult> ShowWelcomeDialog();

        IObservable<DialogResult> ShowAudiobooksHowToDialog();

        IObservable<PositionChooseDialogResult> ShowPositionChooseDialog(string content, IEnumerable<PositionChooseDialogItem> items);

        void HidePositionChooseDialog();


        IObservable<ButtonsDescriptionsDialogResult> ShowButtonsDescriptionsDialog(
            IEnumerable<ButtonOptionItem> items, string cancelText, string checkBoxText = null);

        IObservable<TutorialDialogResult> ShowTutorialDialog();

        /// <summary>
        /// previousUserRating defaults to 0.
        /// </summary>
        IObservable<UserRatingDialogResult> ShowUserRatingDialog(string imageUrl, int previousUserRating = 0);

        IObservable<TutorialDialogResult> ShowUserRatingTutorialDialog();

        IObservable<AppUpdateRequiredDialogResult> ShowAppUpdateRequiredDialog();
    }

    public enum TutorialDialogResult
    {
        Close,
        RemindLater
    }
}
