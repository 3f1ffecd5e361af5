// Stand-in for Xamarin.Android.Google.BillingClient's Android.BillingClient.Api.PurchaseState.
namespace Android.BillingClient.Api
{
	public enum PurchaseState
	{
		UnspecifiedState = 0,
		Purchased = 1,
		Pending = 2,
	}
}
