// Stand-in for Xamarin.Android.Google.BillingClient's Android.BillingClient.Api.QueryPurchasesResult: a result and the purchases held.
using System.Collections.Generic;

namespace Android.BillingClient.Api
{
	public partial class QueryPurchasesResult : Java.Lang.Object
	{
		internal QueryPurchasesResult(BillingResult result, IList<Purchase> purchases)
		{
			Result = result;
			Purchases = purchases;
		}

		public BillingResult Result { get; }
		public IList<Purchase> Purchases { get; }
	}
}
