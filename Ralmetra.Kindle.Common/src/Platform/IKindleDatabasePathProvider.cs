/*
 * Contract that supplies the full file path of the local database.
 */
namespace Ralmetra.Kindle.Common.Platform
{
	public interface IKindleDatabasePathProvider
	{
		string ProvideDbPath();
	}
}
