/*
 * Supplies the Realm configuration from which Realm instances are opened.
 */
using Realms;

namespace Ralmetra.Kindle.Db.DataAccess;

public interface IKindleRealmConfig
{
    RealmConfigurationBase RealmConfiguration { get; }
}
