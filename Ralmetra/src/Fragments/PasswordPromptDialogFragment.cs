using Android.App;
using Android.Content;
using Android.Widget;
using Ralmetra.Mobile.Common.Sync;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.Dialogs.Android.DialogFragments;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Fragments
{
	/// <summary>
	/// Asks for the account's password again (it was changed elsewhere): Log in keeps the password as the last
	/// login's and signs the last login's user in with it; the activity follows the sign-in as for any login.
	/// </summary>
	public class PasswordPromptDialogFragment : ResultDialogFragment<DialogResult>
	{
		private EditText _password;

		public static PasswordPromptDialogFragment NewInstance() => new PasswordPromptDialogFragment();

		protected override AlertDialog.Builder Build(AlertDialog.Builder builder)
		{
			var view = Activity.LayoutInflater.Inflate(Resource.Layout.Layout_ChangePassword, null);
			view.FindViewById<TextView>(Resource.Id.PasswordBoxHint).Text = StringResources.PasswordHint;
			_password = view.FindViewById<EditText>(Resource.Id.PasswordBox);

			return Buttons(builder.SetTitle(StringResources.ChangePassword).SetView(view), StringResources.Login, StringResources.Cancel);
		}

		public override void OnClick(IDialogInterface dialog, int which)
		{
			var result = ButtonResult(which);
			var settings = (Activity.ApplicationContext as RalmetraApplication)?.Settings;
			var activationService = IoCContainer.Instance.Resolve<IActivationService>();
			if (result == DialogResult.Positive && settings != null && !activationService.InProgress)
			{
				settings.LastLoginPassword = _password.Text;
				activationService.SignInAsync(settings.LastLoginUserName, settings.LastLoginPassword);
			}

			SetResult(result);
		}
	}
}
