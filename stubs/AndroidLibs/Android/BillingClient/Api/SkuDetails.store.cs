// Stand-in for Xamarin.Android.Google.BillingClient's Android.BillingClient.Api.SkuDetails (part 2): a
// product a test offers through BillingClient.Offer. Prices are in micros; periods in ISO 8601 ("P1M").
namespace Android.BillingClient.Api
{
	public partial class SkuDetails
	{
		public SkuDetails(string sku, long priceAmountMicros, string priceCurrencyCode, string subscriptionPeriod, string freeTrialPeriod)
		{
			Sku = sku;
			PriceAmountMicros = priceAmountMicros;
			PriceCurrencyCode = priceCurrencyCode;
			SubscriptionPeriod = subscriptionPeriod;
			FreeTrialPeriod = freeTrialPeriod;
		}
	}
}
