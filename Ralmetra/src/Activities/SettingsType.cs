namespace Ralmetra.Activities
{
	/// <summary>
	/// The settings screen's tabs, numbered as their pages and switch buttons are when all three are shown.
	/// </summary>
	public enum SettingsType
	{
		Ebooks = 0,
		Audiobooks = 1,
		Account = 2,
	}
}
