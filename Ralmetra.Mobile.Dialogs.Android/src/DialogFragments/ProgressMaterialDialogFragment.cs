using Android.App;
using Android.Content;
using Android.OS;
using Ralmetra.Mobile.UI;
using DialogFragment = Android.Support.V4.App.DialogFragment;

namespace Ralmetra.Mobile.Dialogs.Android.DialogFragments
{
    /// <summary>
    /// A progress wheel with a title and a text, which the user cannot dismiss; the service hides
    /// it by its tag.
    /// </summary>
    public class ProgressMaterialDialogFragment : DialogFragment, IDialog
    {
        private Context _context;
        private string _title;
        private string _content;

        public static ProgressMaterialDialogFragment NewInstance(string title, string content) =>
            new ProgressMaterialDialogFragment { _title = title, _content = content };

        public string DialogTag => "ProgressDialogFragment";

        public void Show<T>(T target)
        {
            var activity = (IBaseActivity)target;
            _context = activity.Context;
            Show(activity.SupportFragmentManager, DialogTag);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = new ProgressDialog(_context) { Indeterminate = true };
            dialog.SetTitle(_title);
            dialog.SetMessage(_content);
            dialog.SetCancelable(false);
            return dialog;
        }
    }
}
