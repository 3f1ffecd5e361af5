using System;
using System.Reactive.Linq;
using Android.App;
using Android.Views;

namespace Ralmetra.Mobile.Dialogs.Android.DialogFragments
{
    /// <summary>
    /// A dialog showing a view that gives its own result: the view's first result is the dialog's,
    /// and closes it; the cancel button cancels the view. The view is told when the dialog closes.
    /// </summary>
    public class CustomDialogWithResult<T> : ResultDialogFragment<T>
    {
        private IDialogViewWithResult<T> _content;
        private string _cancelText;

        public static CustomDialogWithResult<T> NewInstance(IDialogViewWithResult<T> content, string cancelText)
        {
            var dialog = new CustomDialogWithResult<T> { _content = content, _cancelText = cancelText };
            content.ResultStream.Take(1).Subscribe(result =>
            {
                dialog.SetResult(result);
                dialog.Dismiss();
                content.OnDismiss();
            });
            return dialog;
        }

        protected override AlertDialog.Builder Build(AlertDialog.Builder builder) =>
            Buttons(builder.SetView(_content.View as View), null, _cancelText);

        public override void OnClick(global::Android.Content.IDialogInterface dialog, int which)
        {
            _content.Cancel();
            _content.OnDismiss();
        }
    }
}
