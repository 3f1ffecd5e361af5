/*
 * Base class for repositories that work on the one Realm given at construction. Subclasses use its
 * helpers to add objects or to run changes inside a write transaction.
 */
using System;
using System.Collections.Generic;
using Realms;

namespace Ralmetra.Kindle.Db.DataAccess;

public abstract class KindleRealmRepository : IKindleRealmRepository
{
    protected Realm Realm { get; }

    protected KindleRealmRepository(Realm realm)
    {
        // Null is rejected here, so the helpers and subclasses can use Realm without checking it.
        Realm = realm ?? throw new ArgumentNullException(nameof(realm));
    }

    protected void Add<T>(IEnumerable<T> data) where T : RealmObject
    {
        Realm.AddInTransaction(data);
    }

    protected void Write(Action action)
    {
        Realm.RunInTransaction(action);
    }
}
