// Stand-in for Xamarin.Android.Google.BillingClient's Android.BillingClient.Api.SkuDetails: the members the
// store reads. The billing stand-in offers no products unless a test offers one (SkuDetails.store.cs).
namespace Android.BillingClient.Api
{
	public partial class SkuDetails : Java.Lang.Object
	{
		SkuDetails() { }

		public string Sku { get; }
		public long PriceAmountMicros { get; }
		public string PriceCurrencyCode { get; }
		public string SubscriptionPeriod { get; }
		public string FreeTrialPeriod { get; }
	}
}
