/*
 * Adapts a layout inflated by its base class into a result-producing dialog view, using a result
 * stream supplied by the caller rather than one it creates. Cancel and OnDismiss call the optional
 * callbacks given to the constructor and do nothing when they are null.
 */
using System;
using Ralmetra.Mobile.UI;

namespace Ralmetra.Mobile.Dialogs.Android
{
    public class SimpleDialogViewWithResult<T> : AndroidDialogView, IDialogViewWithResult<T>
    {
        private readonly Action _onCancel;
        private readonly Action _onDismiss;

        public SimpleDialogViewWithResult(IBaseActivity baseActivity, int layoutResourceId, IObservable<T> resultStream, Action onCancel = null, Action onDismiss = null)
            : base(baseActivity, layoutResourceId)
        {
            _onCancel = onCancel;
            _onDismiss = onDismiss;
            ResultStream = resultStream;
        }

        public IObservable<T> ResultStream { get; }

        public void Cancel()
        {
            _onCancel?.Invoke();
        }

        public void OnDismiss()
        {
            _onDismiss?.Invoke();
        }
    }
}
