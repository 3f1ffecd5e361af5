/*
 * Exposes the Realm configuration object needed to open a Realm database.
 */
using Realms;
namespace Ralmetra.Mobile.Db.DataAccess
{
	public interface IRealmConfig
	{
		RealmConfigurationBase RealmConfiguration { get; }
	}
}
