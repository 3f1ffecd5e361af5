/*
 * Abstract base for inflated dialog views that produce their own typed result. Subclasses push
 * values through NotifyResult into a Subject. Consumers get that subject through ResultStream,
 * which is wrapped with AsObservable so they cannot push values themselves. Values pushed before
 * anyone subscribes are not replayed. Cancel and OnDismiss do nothing unless a subclass overrides
 * them.
 */
using System;
using Android.Views;
using Ralmetra.Mobile.UI;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Ralmetra.Mobile.Dialogs.Android
{
    public abstract class CustomDialogView<T> : AndroidDialogView, IDialogViewWithResult<T>
    {
        private readonly ISubject<T> _resultStream = new Subject<T>();

        protected CustomDialogView(IBaseActivity baseActivity, int layoutResourceId) : base(baseActivity, layoutResourceId)
        {
        }

        public IObservable<T> ResultStream => _resultStream.AsObservable();

        protected void NotifyResult(T result)
        {
            _resultStream.OnNext(result);
        }

        public virtual void Cancel()
        {
        }

        public virtual void OnDismiss()
        {
        }
    }
}
