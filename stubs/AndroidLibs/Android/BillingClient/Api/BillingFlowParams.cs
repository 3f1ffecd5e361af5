// Stand-in for Xamarin.Android.Google.BillingClient's Android.BillingClient.Api.BillingFlowParams: the
// product and account a purchase flow is for.
namespace Android.BillingClient.Api
{
	public partial class BillingFlowParams : Java.Lang.Object
	{
		BillingFlowParams(SkuDetails skuDetails, string obfuscatedAccountId)
		{
			SkuDetails = skuDetails;
			ObfuscatedAccountId = obfuscatedAccountId;
		}

		public SkuDetails SkuDetails { get; }
		public string ObfuscatedAccountId { get; }

		public static Builder NewBuilder() => new Builder();

		public partial class Builder : Java.Lang.Object
		{
			SkuDetails _skuDetails;
			string _obfuscatedAccountId;

			public Builder SetSkuDetails(SkuDetails skuDetails)
			{
				_skuDetails = skuDetails;
				return this;
			}

			public Builder SetObfuscatedAccountId(string obfuscatedAccountId)
			{
				_obfuscatedAccountId = obfuscatedAccountId;
				return this;
			}

			public BillingFlowParams Build() => new BillingFlowParams(_skuDetails, _obfuscatedAccountId);
		}
	}
}
