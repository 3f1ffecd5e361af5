// Stand-in for Xamarin.Android.Google.BillingClient's Android.BillingClient.Api.AccountIdentifiers (part 2):
// the account id the purchase flow was given, for a purchase a test makes.
namespace Android.BillingClient.Api
{
	public partial class AccountIdentifiers
	{
		internal AccountIdentifiers(string obfuscatedAccountId)
		{
			ObfuscatedAccountId = obfuscatedAccountId;
		}
	}
}
