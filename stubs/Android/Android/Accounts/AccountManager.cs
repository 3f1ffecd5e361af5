// Stand-in for Mono.Android's Android.Accounts (AccountManager, Account): the accounts the device holds, by type;
// this device holds none.
using Android.Content;

namespace Android.Accounts
{
	public class AccountManager : Java.Lang.Object
	{
		AccountManager() { }

		public static AccountManager Get(Context context) => new AccountManager();

		public Account[] GetAccountsByType(string type) => new Account[0];
	}

	public class Account : Java.Lang.Object
	{
		public Account(string name, string type)
		{
			Name = name;
			Type = type;
		}

		public string Name { get; }

		public string Type { get; }
	}
}
