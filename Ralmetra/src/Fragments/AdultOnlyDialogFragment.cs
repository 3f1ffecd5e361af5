using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Ralmetra.AudioServices;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.Dialogs.Android.DialogFragments;
using Ralmetra.Mobile.Localization;
using CheckBox = global::Android.Widget.CheckBox;

namespace Ralmetra.Fragments
{
	/// <summary>
	/// Asks whether to open an item for adults only; Yes gives Positive, No gives Negative, each with the
	/// "do not ask again" choice and the item the dialog was made for.
	/// </summary>
	public class AdultOnlyDialogFragment : ResultDialogFragment<AdultOnlyDialogResult>
	{
		private const string ArgumentItemId = "item_id";

		private CheckBox _doNotAskAgain;

		public static AdultOnlyDialogFragment NewInstance(long itemId)
		{
			var arguments = new Bundle();
			arguments.PutLong(ArgumentItemId, itemId);
			return new AdultOnlyDialogFragment { Arguments = arguments };
		}

		protected override AlertDialog.Builder Build(AlertDialog.Builder builder)
		{
			var view = Activity.LayoutInflater.Inflate(Resource.Layout.Layout_AdultOnly, null);
			view.FindViewById<TextView>(Resource.Id.AdultQuestion).Text = StringResources.AdultOnlyQuestion;
			_doNotAskAgain = view.FindViewById<CheckBox>(Resource.Id.dont_ask_again);
			_doNotAskAgain.Text = StringResources.DoNotAskAgain;

			return Buttons(builder.SetView(view), StringResources.Yes, StringResources.No);
		}

		public override void OnClick(IDialogInterface dialog, int which) =>
			SetResult(new AdultOnlyDialogResult(ButtonResult(which), _doNotAskAgain.Checked, Arguments.GetLong(ArgumentItemId)));
	}
}
