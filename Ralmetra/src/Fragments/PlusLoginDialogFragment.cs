using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Ralmetra.Activities;
using Ralmetra.Core.Comm;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.Dialogs.Android.DialogFragments;
using Ralmetra.Mobile.Localization;
using Ralmetra.Reader.Sync;

namespace Ralmetra.Fragments
{
	/// <summary>
	/// Logs in with the operator account of the given phone number: Log in activates the device with that
	/// account (or merges it into the signed-in one) and gives Positive when that succeeded, Error with the
	/// server's message shown when it did not; Cancel gives Negative. The activity is told the result.
	/// </summary>
	public class PlusLoginDialogFragment : ResultDialogFragment<DialogResult>
	{
		private const string ArgumentPhoneNumber = "phone_number";

		public static PlusLoginDialogFragment NewInstance(string phoneNumber)
		{
			var arguments = new Bundle();
			arguments.PutString(ArgumentPhoneNumber, phoneNumber);
			return new PlusLoginDialogFragment { Arguments = arguments };
		}

		protected override AlertDialog.Builder Build(AlertDialog.Builder builder) =>
			Buttons(builder.SetTitle(StringResources.LoginWith).SetMessage(Arguments.GetString(ArgumentPhoneNumber)),
				StringResources.Login, StringResources.Cancel);

		public override void OnClick(IDialogInterface dialog, int which)
		{
			var activity = Activity;
			if (ButtonResult(which) != DialogResult.Positive)
			{
				Finish(activity, ButtonResult(which));
				return;
			}

			var phoneNumber = Arguments.GetString(ArgumentPhoneNumber);
			Task.Run(() => Activation.ActivateExternalAccount(Domain.Plus, true, phoneNumber)).ContinueWith(login =>
				activity.RunOnUiThread(() =>
				{
					var error = login.IsFaulted ? login.Exception.InnerException.Message : login.Result.ErrorMessage;
					if (!login.IsFaulted && login.Result.Result)
					{
						Finish(activity, DialogResult.Positive);
						return;
					}

					Toast.MakeText(activity, error ?? StringResources.login_error_msg, ToastLength.Long).Show();
					Finish(activity, DialogResult.Error);
				}));
		}

		private void Finish(Activity activity, DialogResult result)
		{
			SetResult(result);
			(activity as BaseActivity)?.OnPlusLoginDialogDismissed(result);
		}
	}
}
