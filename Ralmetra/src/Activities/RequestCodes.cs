namespace Ralmetra.Activities
{
	/// <summary>
	/// Request codes the older app's activities start each other with. UnlimitedPurchase is 8, the code
	/// BaseActivity starts the account-merge prompt with after a Plus login, whose return the tabs
	/// activity answers by opening the purchase; the others stay clear of the literal codes (1-10) the
	/// activities use.
	/// </summary>
	public enum RequestCodes
	{
		UnlimitedPurchase = 8,
		UnlimitedBuyRequest = 20,
		WordsBuyRequest = 21,
		BuyTab = 22,
		ChooseCountryRequestCode = 23,
	}

	/// <summary>
	/// Request codes of the start screen's runtime permission check and of the system's app-details page it sends
	/// the user to when a permission was refused for good.
	/// </summary>
	public enum RequestPermissionCodes
	{
		PermissionsCheck = 24,
		GotoDevicePermissionSettings = 25,
	}
}
