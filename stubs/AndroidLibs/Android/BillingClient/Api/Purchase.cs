// Stand-in for Xamarin.Android.Google.BillingClient's Android.BillingClient.Api.Purchase: the members the
// store reads. The billing stand-in holds no purchases unless a test pays a flow (Purchase.store.cs).
using System.Collections.Generic;

namespace Android.BillingClient.Api
{
	public partial class Purchase : Java.Lang.Object
	{
		Purchase() { }

		public AccountIdentifiers AccountIdentifiers { get; internal set; }
		public bool IsAcknowledged { get; internal set; }
		public string PackageName { get; }
		public PurchaseState PurchaseState { get; }
		public string PurchaseToken { get; }
		public IList<string> Skus { get; } = new List<string>();
	}
}
