/*
 * Declares the operations for showing and hiding dialogs, toasts and progress indicators. Most
 * show calls return an observable that reports how the dialog ended or what it produced, instead
 * of blocking. Hide calls pick what to close by tag, by an optional owner, or just the current
 * dialog, and IsDialogShown reports whether one is open.
 */
using System;
using System.Collections.Generic;

namespace Ralmetra.Mobile.Dialogs
{
    public interface IDialogService
    {
        IObservable<DialogResult> ShowMessageDialog(string content, string positive = null, string negative = null, string title = null);
        IObservable<DialogResult> ShowMessageDialog(Func<IDialogView> content, string positive = null, string negative = null, string title = null);
        void ShowToast(string message, int duration = 2000);
        void ShowProgressDialog(string title, string content);
        void HideProgressDialog(object owner = null);

        /// <summary>
        /// Items must derive from DialogListItem, so the chosen entry comes back with its own type.
        /// </summary>
        IObservable<DialogListResult<T>> ShowListDialog<T>(IEnumerable<T> listItems, string cancelOption = null, string title = null, bool cancelable = false) where T : DialogListItem;

        IObservable<DialogResult> ShowPagedDialog(Func<IEnumerable<IDialogView>> dialogPages, string nextPageText);

        IObservable<T> ShowCustomDialog<T>(Func<IDialogViewWithResult<T>> content, string cancelText = null);
        /// <summary>
        /// The optional validator takes one character and answers with a ValidatorResult.
        /// </summary>
        IObservable<InputDialogResult> ShowInputDialog(string title, string content, string inputHint, string prefillInput, string positiveText, string negativeText, Func<char, ValidatorResult> inputValidator = null);

        bool IsDialogShown { get; }

        void HideCurrentDialog();
        void HideDialog(string dialogTag, object owner = null);
    }
}
