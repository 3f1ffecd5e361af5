// Stand-in for Xamarin.Android.Google.BillingClient's Android.BillingClient.Api.AcknowledgePurchaseParams:
// the token of the purchase to acknowledge.
namespace Android.BillingClient.Api
{
	public partial class AcknowledgePurchaseParams : Java.Lang.Object
	{
		AcknowledgePurchaseParams(string purchaseToken)
		{
			PurchaseToken = purchaseToken;
		}

		public string PurchaseToken { get; }

		public static Builder NewBuilder() => new Builder();

		public partial class Builder : Java.Lang.Object
		{
			string _purchaseToken;

			public Builder SetPurchaseToken(string purchaseToken)
			{
				_purchaseToken = purchaseToken;
				return this;
			}

			public AcknowledgePurchaseParams Build() => new AcknowledgePurchaseParams(_purchaseToken);
		}
	}
}
