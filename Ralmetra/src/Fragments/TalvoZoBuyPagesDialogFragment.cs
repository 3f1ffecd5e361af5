/*
 * Shows a confirmation dialog for buying a number of pages at a price, with an auto-renew
 * checkbox. NewInstance puts the pages, price, currency and currency position into Arguments, and
 * OnCreateDialog formats them into the text. The host activity is the listener. The positive
 * button passes it a copy of Arguments with the auto_renew flag added, and both buttons dismiss
 * the dialog.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using Java.Lang;
using CheckBox = global::Android.Widget.CheckBox;

namespace Ralmetra.Fragments {
	public class TalvoZoBuyPagesDialogFragment : global::Android.Support.V4.App.DialogFragment {
		
		public const string ArgumentPages = "pages";
		public const string ArgumentPrice = "price";
		public const string ArgumentPriceCurrency = "price_currency";
		public const string ArgumentPriceCurrencyBeforePriceValue = "price_currency_before_price_value";
		public const string ArgumentAutoRenew = "auto_renew";
		
		public const string Tag = "TalvoZoBuyPagesDialogFragment";
		TextView tvPriceForPages;
		CheckBox cbAutoRenew;
		
		public override void OnAttach(Activity activity) {
			base.OnAttach(activity);
			// The host activity must implement Listener, or this cast throws when the fragment
			// attaches.
			listener = (Listener)activity;
		}
		
		public override void OnDetach() {
			base.OnDetach();
			// Cleared so that a click arriving while detached skips the callback rather than
			// reaching the old activity.
			listener = null;
		}
		
		public override Dialog OnCreateDialog(Bundle savedInstanceState) {
			// Keeps this fragment instance and its fields when the activity is recreated.
			RetainInstance = true;
			
			var view = Activity.GetSystemService (Context.LayoutInflaterService).JavaCast<LayoutInflater> ()
				.Inflate(Resource.Layout.TalvoZoBuyPagesDialogLayout, null);
			cbAutoRenew = view.FindViewById<CheckBox>(Resource.Id.cbAutoRenew);
			
			tvPriceForPages = view.FindViewById<TextView>(Resource.Id.tvPriceForPages);
			var priceFormatted = Helpers.FormatHelper.GetFormattedPrice(Arguments.GetDouble(ArgumentPrice), Arguments.GetString(ArgumentPriceCurrency),
				Arguments.GetBoolean(ArgumentPriceCurrencyBeforePriceValue), true);
			
			// The format string gets the page count first and the formatted price second.
			tvPriceForPages.Text = string.Format(GetString(Resource.String.TalvoZoBuyNumberOfPages), Arguments.GetInt(ArgumentPages), priceFormatted);
			
			return new AlertDialog.Builder(Activity)
				.SetTitle(GetString(Resource.String.Confirmation))
				.SetView(view)
				.SetPositiveButton(GetString(Resource.String.TalvoZoBuyPayment),new PositiveButtonOnClickListener(this))
				.SetNegativeButton(GetString(Resource.String.Cancel), new NegativeButtonOnClickListener(this))
				.Create();
		}

		private class PositiveButtonOnClickListener : Java.Lang.Object, IDialogInterfaceOnClickListener
		{
			private TalvoZoBuyPagesDialogFragment dlg;

			public PositiveButtonOnClickListener(TalvoZoBuyPagesDialogFragment dlg)
			{
				this.dlg = dlg;
			}

			public void OnClick (IDialogInterface dialog, int which) {
				if (dlg.listener != null) {
					// Copying into a new Bundle lets the flag be added without changing the
					// fragment's own Arguments.
					var bundle = new Bundle(dlg.Arguments);
					bundle.PutBoolean(TalvoZoBuyPagesDialogFragment.ArgumentAutoRenew,
						dlg.cbAutoRenew.Checked);
					dlg.listener.OnTalvoZoBuyPagesRequest(
						bundle);
				}
				// Dismiss runs whether or not a listener is attached, so with no listener the
				// dialog just closes without sending a request.
				dlg.Dismiss();
			}
		}

		private class NegativeButtonOnClickListener : Java.Lang.Object, IDialogInterfaceOnClickListener
		{
			private TalvoZoBuyPagesDialogFragment dlg;

			public NegativeButtonOnClickListener(TalvoZoBuyPagesDialogFragment dlg)
			{
				this.dlg = dlg;
			}

			public void OnClick (IDialogInterface dialog, int which) {
				dlg.Dismiss();
			}
		}


		/// <summary>
		/// ArgumentAutoRenew is not set here; it appears only in the bundle handed to the listener
		/// when the user confirms.
		/// </summary>
		public static TalvoZoBuyPagesDialogFragment NewInstance(int pages, double price, string currency, bool currencyBeforeValue)
		{
			var fragment = new TalvoZoBuyPagesDialogFragment();
			var bundle = new Bundle();
			bundle.PutInt(TalvoZoBuyPagesDialogFragment.ArgumentPages, pages);
			bundle.PutDouble(TalvoZoBuyPagesDialogFragment.ArgumentPrice, price);
			bundle.PutString(TalvoZoBuyPagesDialogFragment.ArgumentPriceCurrency, currency);
			bundle.PutBoolean(TalvoZoBuyPagesDialogFragment.ArgumentPriceCurrencyBeforePriceValue, currencyBeforeValue);
			fragment.Arguments = bundle;
			return fragment;
		}
		
		/// <summary>
		/// Set in OnAttach and cleared in OnDetach; while it is null, the positive button only
		/// closes the dialog.
		/// </summary>
		Listener listener;
		public interface Listener {
			void OnTalvoZoBuyPagesRequest(Bundle args);
		}
	}
}
