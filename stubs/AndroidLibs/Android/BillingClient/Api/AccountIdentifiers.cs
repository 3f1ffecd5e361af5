// Stand-in for Xamarin.Android.Google.BillingClient's Android.BillingClient.Api.AccountIdentifiers.
namespace Android.BillingClient.Api
{
	public partial class AccountIdentifiers : Java.Lang.Object
	{
		AccountIdentifiers() { }

		public string ObfuscatedAccountId { get; }
	}
}
