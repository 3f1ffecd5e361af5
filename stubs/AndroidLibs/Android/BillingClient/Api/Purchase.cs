// Stand-in for Xamarin.Android.Google.BillingClient's Android.BillingClient.Api.Purchase: the members the
// store reads. The billing stand-in holds no purchases, so none is ever made here.
using System.Collections.Generic;

namespace Android.BillingClient.Api
{
	public partial class Purchase : Java.Lang.Object
	{
		Purchase() { }

		public AccountIdentifiers AccountIdentifiers { get; }
		public bool IsAcknowledged { get; }
		public string PackageName { get; }
		public PurchaseState PurchaseState { get; }
		public string PurchaseToken { get; }
		public IList<string> Skus { get; } = new List<string>();
	}
}
