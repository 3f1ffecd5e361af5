namespace Ralmetra.Activities.Interfaces
{
	/// <summary>
	/// The older app's activities (BaseActivity) as the owners of its settings screen: the top bars'
	/// settings buttons open it through their activity.
	/// </summary>
	public interface ISettingsProvider
	{
		void ShowSettings();
	}
}
