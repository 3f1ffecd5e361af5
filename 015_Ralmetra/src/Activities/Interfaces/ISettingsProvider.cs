namespace Ralmetra.Activities.Interfaces
{
	/// <summary>
	/// Marks the older app's activities (BaseActivity) as the owners of its settings screens; nothing asks it
	/// for members.
	/// </summary>
	public interface ISettingsProvider
	{
	}
}
