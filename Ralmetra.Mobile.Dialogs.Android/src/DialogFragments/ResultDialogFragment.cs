using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Android.App;
using Android.Content;
using Android.OS;
using Ralmetra.Mobile.UI;
using DialogFragment = Android.Support.V4.App.DialogFragment;

namespace Ralmetra.Mobile.Dialogs.Android.DialogFragments
{
    /// <summary>
    /// Base of the dialog fragments with a result: shown on an activity under its tag, it builds
    /// its alert dialog when the fragment makes its dialog, and gives one result, after which the
    /// stream completes. The dialog's buttons come back here (positive, negative, neutral).
    /// </summary>
    public abstract class ResultDialogFragment<T> : DialogFragment, IDialogWithResult<T>, IDialogInterfaceOnClickListener
    {
        private readonly ReplaySubject<T> _result = new ReplaySubject<T>(1);

        /// <summary>
        /// The type's name without a generic arity (CustomDialogWithResult, as the services hide it by).
        /// </summary>
        public virtual string DialogTag => GetType().Name.Split('`')[0];

        public IObservable<T> ResultStream => _result.AsObservable();

        protected Context DialogContext { get; private set; }

        public void Show<TTarget>(TTarget target)
        {
            var activity = (IBaseActivity)target;
            DialogContext = activity.Context;
            Show(activity.SupportFragmentManager, DialogTag);
        }

        /// <summary>
        /// Shown through the fragment manager alone (not Show(target)), the dialog is built on the fragment's activity.
        /// </summary>
        public override Dialog OnCreateDialog(Bundle savedInstanceState) => Build(new AlertDialog.Builder(DialogContext ?? Activity)).Create();

        protected abstract AlertDialog.Builder Build(AlertDialog.Builder builder);

        public abstract void OnClick(IDialogInterface dialog, int which);

        protected void SetResult(T result)
        {
            _result.OnNext(result);
            _result.OnCompleted();
        }

        /// <summary>
        /// The result of a button: DialogInterface's -1 positive, -2 negative, -3 neutral.
        /// </summary>
        protected static DialogResult ButtonResult(int which) =>
            which == -1 ? DialogResult.Positive : which == -3 ? DialogResult.Neutral : DialogResult.Negative;

        protected AlertDialog.Builder Buttons(AlertDialog.Builder builder, string positive, string negative)
        {
            if (positive != null)
            {
                builder.SetPositiveButton(positive, this);
            }

            if (negative != null)
            {
                builder.SetNegativeButton(negative, this);
            }

            return builder;
        }
    }
}
