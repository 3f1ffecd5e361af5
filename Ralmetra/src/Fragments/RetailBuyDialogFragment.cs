using System;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Ralmetra.AudioServices;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue.New;
using Ralmetra.Mobile.Dialogs;
using Ralmetra.Mobile.Dialogs.Android.DialogFragments;
using Ralmetra.Mobile.Localization;
using CheckBox = global::Android.Widget.CheckBox;
using Ralmetra.Reader.Utils;

namespace Ralmetra.Fragments
{
	/// <summary>
	/// Confirms the purchase of an item: the balance now and after the purchase, whether to pay part with
	/// loyalty points (ticked when the balance needs them) and, when the account has one, whether to charge the
	/// subscription's payment method. Buy gives Positive with those choices, Cancel gives Negative.
	/// </summary>
	public class RetailBuyDialogFragment : ResultDialogFragment<RetailBuyDialogResult>
	{
		private DetailedItemNewResponse _detailedItem;
		private AccountInfoNewResponse _accountInfo;
		private CheckBox _usePoints;
		private CheckBox _useAdditionalPaymentMethod;

		public static RetailBuyDialogFragment NewInstance(DetailedItemNewResponse detailedItem, AccountInfoNewResponse accountInfo) =>
			new RetailBuyDialogFragment { _detailedItem = detailedItem, _accountInfo = accountInfo };

		protected override AlertDialog.Builder Build(AlertDialog.Builder builder)
		{
			var view = Activity.LayoutInflater.Inflate(Resource.Layout.Layout_RetailBuyDialog, null);
			view.FindViewById<TextView>(Resource.Id.Message).Text = CatalogueStrings.getCurrentBalanceText(_accountInfo);
			view.FindViewById<TextView>(Resource.Id.Message2).Text = CatalogueStrings.getFutureBalanceText(_accountInfo);

			_usePoints = view.FindViewById<CheckBox>(Resource.Id.UseMoleClubPoints);
			_usePoints.Text = StringResources.UseLoyaltyPoints;
			_usePoints.Checked = _accountInfo.MinimumPointsUsed > 0;
			_usePoints.Visibility = _accountInfo.IsInLoyality && _accountInfo.PointsCurrent > 0 ? ViewStates.Visible : ViewStates.Gone;

			_useAdditionalPaymentMethod = view.FindViewById<CheckBox>(Resource.Id.UseAdditionalPaymentMethod);
			_useAdditionalPaymentMethod.Text = StringResources.ChargeFromUnlimitedPaymentMethod;
			_useAdditionalPaymentMethod.Checked = _accountInfo.AgreedToPayFromUnlPaymentMethod;
			_useAdditionalPaymentMethod.Visibility = _accountInfo.AdditionalPaymentMethod != null ? ViewStates.Visible : ViewStates.Gone;

			return Buttons(builder.SetTitle(CatalogueStrings.getBuyAckDialogTitle(null, false, _detailedItem.Title)).SetView(view),
				StringResources.Buy, StringResources.Cancel);
		}

		public override void OnClick(IDialogInterface dialog, int which)
		{
			var result = ButtonResult(which);
			if (result != DialogResult.Positive)
			{
				SetResult(new RetailBuyDialogResult(result));
				return;
			}

			// Points pay at most what the account may use of them, and never less than the balance needs.
			int? points = _usePoints.Visibility == ViewStates.Visible && _usePoints.Checked
				? Math.Max(_accountInfo.MinimumPointsUsed, Math.Min(_accountInfo.PointsCurrent, _accountInfo.PointsMaxUse))
				: (int?)null;
			SetResult(new RetailBuyDialogResult(result, points,
				_useAdditionalPaymentMethod.Visibility == ViewStates.Visible && _useAdditionalPaymentMethod.Checked));
		}
	}
}
