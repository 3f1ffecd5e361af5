/*
 * Holds one shared Realm instance set up by Init, and lets callers block until that setup ends.
 */
using Realms;

namespace Ralmetra.Kindle.Db.DataAccess;

public interface IKindleRealmHolder
{
    Realm Instance { get; }
    void Init();
    void WaitForInit();
}
