// Stand-in for Xamarin.Android.Google.BillingClient's Android.BillingClient.Api.BillingResult: a response code.
namespace Android.BillingClient.Api
{
	public partial class BillingResult : Java.Lang.Object
	{
		internal BillingResult(BillingResponseCode responseCode)
		{
			ResponseCode = responseCode;
		}

		public BillingResponseCode ResponseCode { get; }
	}
}
