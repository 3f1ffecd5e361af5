using Android.App;
using Android.Views;

namespace Ralmetra.Mobile.Dialogs.Android.DialogFragments
{
    /// <summary>
    /// A message (a text or a view) with a title and up to two buttons; the result is the button
    /// pressed.
    /// </summary>
    public class MessageDialogFragment : ResultDialogFragment<DialogResult>
    {
        private string _content;
        private View _view;
        private string _positive;
        private string _negative;
        private string _title;

        public static MessageDialogFragment NewInstance(string content, string positive, string negative, string title) =>
            new MessageDialogFragment { _content = content, _positive = positive, _negative = negative, _title = title };

        public static MessageDialogFragment NewInstance(View view, string positive, string negative, string title) =>
            new MessageDialogFragment { _view = view, _positive = positive, _negative = negative, _title = title };

        protected override AlertDialog.Builder Build(AlertDialog.Builder builder)
        {
            builder.SetTitle(_title);
            if (_view != null)
            {
                builder.SetView(_view);
            }
            else
            {
                builder.SetMessage(_content);
            }

            return Buttons(builder, _positive, _negative);
        }

        public override void OnClick(global::Android.Content.IDialogInterface dialog, int which) => SetResult(ButtonResult(which));
    }
}
