// Stand-in for Xamarin.Android.Google.BillingClient's Android.BillingClient.Api.BillingClient: a Play
// billing connection that answers unpaid. It connects, offers no products, holds no purchases, and a
// purchase flow ends with the item unavailable (told to the purchases listener too, as Play does).
// Only a test's own calls (BillingClient.store.cs) offer products or let the next purchase flow end paid;
// the Android host's offer command offers a product too.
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
			=> Task.FromResult(new QuerySkuDetailsResult(Answer(BillingResponseCode.Ok), OfferedFor(skuDetailsParams)));

		public Task<QueryPurchasesResult> QueryPurchasesAsync(QueryPurchasesParams queryPurchasesParams)
			=> Task.FromResult(new QueryPurchasesResult(Answer(BillingResponseCode.Ok), HeldPurchases()));

		/// <summary>Only a held purchase can be acknowledged.</summary>
		public Task<BillingResult> AcknowledgePurchaseAsync(AcknowledgePurchaseParams acknowledgeParams)
			=> Task.FromResult(Answer(Acknowledge(acknowledgeParams.PurchaseToken)
				? BillingResponseCode.Ok
				: BillingResponseCode.ItemNotOwned));

		/// <summary>
		/// Unpaid: the item is unavailable, unless a test paid this flow (PayNextPurchaseFlow).
		/// </summary>
		public BillingResult LaunchBillingFlow(Activity activity, BillingFlowParams billingFlowParams)
		{
			var paid = _connected ? TakePaidPurchase(billingFlowParams) : null;
			var result = paid != null ? Answer(BillingResponseCode.Ok) : Answer(BillingResponseCode.ItemUnavailable);
			_purchasesUpdated?.Invoke(result, paid != null ? new List<Purchase> { paid } : null);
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
