using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Widget;
using Ralmetra.AudioServices;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.Dialogs.Android.DialogFragments;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Fragments
{
	/// <summary>
	/// Shows the given text over a phone number field: Ok gives Positive with the number typed, Cancel gives
	/// Negative without one.
	/// </summary>
	public class PhoneNumberPromptDialogFragment : ResultDialogFragment<PhoneNumberPromptDialogResult>
	{
		private const string ArgumentContent = "content";

		private EditText _phoneNumber;

		public static PhoneNumberPromptDialogFragment NewInstance(string content)
		{
			var arguments = new Bundle();
			arguments.PutString(ArgumentContent, content);
			return new PhoneNumberPromptDialogFragment { Arguments = arguments };
		}

		protected override AlertDialog.Builder Build(AlertDialog.Builder builder)
		{
			_phoneNumber = new EditText(Activity) { InputType = InputTypes.ClassPhone };

			return Buttons(builder.SetMessage(Arguments.GetString(ArgumentContent)).SetView(_phoneNumber),
				StringResources.Ok, StringResources.Cancel);
		}

		public override void OnClick(IDialogInterface dialog, int which)
		{
			var result = ButtonResult(which);
			SetResult(new PhoneNumberPromptDialogResult(result, result == DialogResult.Positive ? _phoneNumber.Text : null));
		}
	}
}
