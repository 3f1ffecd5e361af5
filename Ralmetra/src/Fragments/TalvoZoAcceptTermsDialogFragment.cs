using Android.App;
using Android.Content;
using Android.Widget;
using Ralmetra.AudioServices;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.Dialogs.Android.DialogFragments;
using Ralmetra.Mobile.Localization;
using CheckBox = global::Android.Widget.CheckBox;

namespace Ralmetra.Fragments
{
	/// <summary>
	/// Asks to accept the terms before the operator login: Ok gives Positive with whether the terms box is
	/// ticked, Cancel gives Negative with the terms not accepted.
	/// </summary>
	public class TalvoZoAcceptTermsDialogFragment : ResultDialogFragment<TalvoZoAcceptTermsDialogResult>
	{
		private CheckBox _acceptTerms;

		public static TalvoZoAcceptTermsDialogFragment NewInstance() => new TalvoZoAcceptTermsDialogFragment();

		protected override AlertDialog.Builder Build(AlertDialog.Builder builder)
		{
			var view = Activity.LayoutInflater.Inflate(Resource.Layout.Layout_TalvoZoAcceptTermsDialog, null);
			view.FindViewById<TextView>(Resource.Id.TermsLink).Text = StringResources.Regulations;
			_acceptTerms = view.FindViewById<CheckBox>(Resource.Id.AcceptTerms);
			_acceptTerms.Text = StringResources.AcceptTerms;

			return Buttons(builder.SetTitle(StringResources.OperatorLoginViewTalvoZoTitle).SetView(view), StringResources.Ok, StringResources.Cancel);
		}

		public override void OnClick(IDialogInterface dialog, int which)
		{
			var result = ButtonResult(which);
			SetResult(new TalvoZoAcceptTermsDialogResult(result, result == DialogResult.Positive && _acceptTerms.Checked));
		}
	}
}
