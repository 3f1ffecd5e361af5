namespace Ralmetra.Reader.Native
{
	/// <summary>
	/// What the platform's updater process is started for (IPlatform.getUpdaterProcess).
	/// </summary>
	public class UpdaterInfo
	{
	}
}
