using Android.App;
using Android.Content;
using Android.Text;
using Android.Widget;
using Ralmetra.AudioServices;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.Dialogs.Android.DialogFragments;
using Ralmetra.Mobile.Localization;
using CheckBox = global::Android.Widget.CheckBox;

namespace Ralmetra.Fragments
{
	/// <summary>
	/// Asks for the phone number of the operator account and to accept the terms: Ok gives Positive with the
	/// terms choice and the number (which the login dialog then takes), Cancel gives Negative.
	/// </summary>
	public class PlusAcceptTermsDialogFragment : ResultDialogFragment<PlusAcceptTermsDialogResult>
	{
		private EditText _phoneNumber;
		private CheckBox _acceptTerms;

		public static PlusAcceptTermsDialogFragment NewInstance() => new PlusAcceptTermsDialogFragment();

		protected override AlertDialog.Builder Build(AlertDialog.Builder builder)
		{
			var view = Activity.LayoutInflater.Inflate(Resource.Layout.Layout_PlusAcceptTermsDialog, null);
			_phoneNumber = view.FindViewById<EditText>(Resource.Id.PhoneNumberEdit);
			_phoneNumber.InputType = InputTypes.ClassPhone;
			view.FindViewById<TextView>(Resource.Id.TermsLink).Text = StringResources.Regulations;
			_acceptTerms = view.FindViewById<CheckBox>(Resource.Id.AcceptTerms);
			_acceptTerms.Text = StringResources.AcceptTerms;

			return Buttons(builder.SetView(view), StringResources.Ok, StringResources.Cancel);
		}

		public override void OnClick(IDialogInterface dialog, int which)
		{
			var result = ButtonResult(which);
			var accepted = result == DialogResult.Positive && _acceptTerms.Checked;
			SetResult(new PlusAcceptTermsDialogResult(result, accepted, accepted ? _phoneNumber.Text : null));
		}
	}
}
