// Stand-in for Xamarin.Android.Google.BillingClient's Android.BillingClient.Api.Purchase (part 2): a
// purchase a test pays a flow with (BillingClient.PayNextPurchaseFlow), not yet acknowledged; the flow
// gives it the account id it was launched with.
namespace Android.BillingClient.Api
{
	public partial class Purchase
	{
		public Purchase(string packageName, string sku, string purchaseToken, PurchaseState purchaseState)
		{
			PackageName = packageName;
			Skus.Add(sku);
			PurchaseToken = purchaseToken;
			PurchaseState = purchaseState;
		}
	}
}
