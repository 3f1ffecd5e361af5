using Android.App;
using Android.Content;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.Dialogs.Android.DialogFragments;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.RateApp;

namespace Ralmetra.Fragments
{
	/// <summary>
	/// Asks the user to rate the app: Rate now opens the app's store page, Later closes the dialog.
	/// </summary>
	public class RateAppDialogFragment : ResultDialogFragment<DialogResult>
	{
		public static RateAppDialogFragment NewInstance() => new RateAppDialogFragment();

		protected override AlertDialog.Builder Build(AlertDialog.Builder builder) =>
			Buttons(builder.SetTitle(StringResources.RateAppTitle).SetMessage(StringResources.RateApp),
				StringResources.RateNow, StringResources.close);

		public override void OnClick(IDialogInterface dialog, int which)
		{
			var result = ButtonResult(which);
			if (result == DialogResult.Positive)
			{
				IoCContainer.Instance.Resolve<IRateAppService>().RateApp();
			}

			SetResult(result);
		}
	}
}
