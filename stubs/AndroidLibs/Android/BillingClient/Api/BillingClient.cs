// Stand-in for Xamarin.Android.Google.BillingClient's Android.BillingClient.Api.BillingClient: a Play
// billing connection that answers unpaid. It connects, offers no products, holds no purchases, and a
// purchase flow ends with the item unavailable (told to the purchases listener too, as Play does).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;

namespace Android.BillingClient.Api
{
	public partial class BillingClient : Java.Lang.Object
	{
		readonly Action<BillingResult, IList<Purchase>> _purchasesUpdated;
		bool _connected;

		BillingClient(Action<BillingResult, IList<Purchase>> purchasesUpdated)
		{
			_purchasesUpdated = purchasesUpdated;
		}

		public static Builder NewBuilder(Context context) => new Builder();

		public Task<BillingResult> StartConnectionAsync(Action onDisconnected)
		{
			_connected = true;
			return Task.FromResult(new BillingResult(BillingResponseCode.Ok));
		}

		public void EndConnection() => _connected = false;

		BillingResult Answer(BillingResponseCode whenConnected)
			=> new BillingResult(_connected ? whenConnected : BillingResponseCode.ServiceDisconnected);

		public BillingResult IsFeatureSupported(string feature) => Answer(BillingResponseCode.Ok);

		public Task<QuerySkuDetailsResult> QuerySkuDetailsAsync(SkuDetailsParams skuDetailsParams)
			=> Task.FromResult(new QuerySkuDetailsResult(Answer(BillingResponseCode.Ok), new List<SkuDetails>()));

		public Task<QueryPurchasesResult> QueryPurchasesAsync(QueryPurchasesParams queryPurchasesParams)
			=> Task.FromResult(new QueryPurchasesResult(Answer(BillingResponseCode.Ok), new List<Purchase>()));

		/// <summary>No purchase is held, so there is none to acknowledge.</summary>
		public Task<BillingResult> AcknowledgePurchaseAsync(AcknowledgePurchaseParams acknowledgeParams)
			=> Task.FromResult(Answer(BillingResponseCode.ItemNotOwned));

		public BillingResult LaunchBillingFlow(Activity activity, BillingFlowParams billingFlowParams)
		{
			var result = Answer(BillingResponseCode.ItemUnavailable);
			_purchasesUpdated?.Invoke(result, null);
			return result;
		}

		public static class SkuType
		{
			public const string Subs = "subs";
		}

		public static class FeatureType
		{
			public const string Subscriptions = "subscriptions";
		}

		public partial class Builder : Java.Lang.Object
		{
			Action<BillingResult, IList<Purchase>> _listener;

			public Builder SetListener(Action<BillingResult, IList<Purchase>> listener)
			{
				_listener = listener;
				return this;
			}

			public Builder EnablePendingPurchases() => this;

			public BillingClient Build() => new BillingClient(_listener);
		}
	}
}
