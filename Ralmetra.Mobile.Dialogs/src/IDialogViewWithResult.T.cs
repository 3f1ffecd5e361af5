/*
 * Dialog content that emits results and can be cancelled or told of dismissal.
 */
using System;

namespace Ralmetra.Mobile.Dialogs
{
    public interface IDialogViewWithResult<out T> : IDialogView
    {
        IObservable<T> ResultStream { get; }

        void Cancel();
        void OnDismiss();
    }
}
