// Stand-in for Xamarin.Android.Google.BillingClient's Android.BillingClient.Api.QuerySkuDetailsResult: a result and the products found.
using System.Collections.Generic;

namespace Android.BillingClient.Api
{
	public partial class QuerySkuDetailsResult : Java.Lang.Object
	{
		internal QuerySkuDetailsResult(BillingResult result, IList<SkuDetails> skuDetails)
		{
			Result = result;
			SkuDetails = skuDetails;
		}

		public BillingResult Result { get; }
		public IList<SkuDetails> SkuDetails { get; }
	}
}
