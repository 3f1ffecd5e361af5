using Android.App;
using Android.Content;
using Ralmetra.Mobile.Common.Dialogs;
using Ralmetra.Mobile.Dialogs.Android.DialogFragments;
using Ralmetra.Mobile.Localization;

namespace Ralmetra.Fragments
{
	/// <summary>
	/// Tells that the app must be updated to go on: the store button gives OpenAppStore, the website button
	/// OpenRalmetraWebsite, Close gives None; the caller opens the page chosen.
	/// </summary>
	public class AppUpdateRequiredDialogFragment : ResultDialogFragment<AppUpdateRequiredDialogResult>
	{
		public static AppUpdateRequiredDialogFragment NewInstance() => new AppUpdateRequiredDialogFragment();

		protected override AlertDialog.Builder Build(AlertDialog.Builder builder) =>
			Buttons(builder.SetMessage(StringResources.AppUpdateRequiredMessage), StringResources.OpenAppStore, StringResources.close)
				.SetNeutralButton(StringResources.OpenRalmetraWebsite, this);

		public override void OnClick(IDialogInterface dialog, int which) =>
			SetResult(which == -1 ? AppUpdateRequiredDialogResult.OpenAppStore
				: which == -3 ? AppUpdateRequiredDialogResult.OpenRalmetraWebsite : AppUpdateRequiredDialogResult.None);
	}
}
