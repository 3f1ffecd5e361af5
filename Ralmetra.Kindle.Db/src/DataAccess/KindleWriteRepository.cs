/*
 * Adds writes to the read repository for items whose stored Realm class TR also implements the
 * item interface T. Write looks the object up and changes it within one transaction, and Clear
 * empties both publication tables.
 */
using System;
using Ralmetra.Kindle.Db.Models;
using Optional;
using Realms;

namespace Ralmetra.Kindle.Db.DataAccess;

internal abstract class KindleWriteRepository<T, TR> : KindleReadRepository<T, TR>, IKindleWriteRepository
    where T : IKindlePersistedItem
    where TR : RealmObject, T
{
    protected KindleWriteRepository(Realm realm) : base(realm)
    {
    }

    public void Write(Guid localId, Action<T> action)
    {
        if (action == null)
        {
            throw new ArgumentNullException(nameof(action));
        }

        // The lookup and the change share one transaction. An unknown localId runs an empty
        // transaction and raises no error.
        Realm.RunInTransaction(() => FindById(localId).MatchSome(action));
    }

    private Option<TR> FindById(Guid localId)
    {
        return Realm.FindOrNone<TR>(localId);
    }

    public void Clear()
    {
        // Both publication tables are cleared whatever T is. Both removals run in one transaction
        // through the base Write, so they commit together.
        Write(() =>
        {
            Realm.RemoveAll<Publications.Model.KindlePublication>();
            Realm.RemoveAll<Publications.Model.KindlePublicationContent>();
        });
    }
}
