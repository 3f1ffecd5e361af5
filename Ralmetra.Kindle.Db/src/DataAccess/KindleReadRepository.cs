using System;
using Ralmetra.Kindle.Db.Models;
using Optional;
using Realms;

namespace Ralmetra.Kindle.Db.DataAccess
{
    /// <summary>
    /// Lookup by local id of the stored Realm type TR, handed out as its public interface T.
    /// </summary>
    internal abstract class KindleReadRepository<T, TR> : KindleRealmRepository, IKindleReadRepository<T>
        where T : IKindlePersistedItem where TR : RealmObject, T
    {
        protected KindleReadRepository(Realm realm) : base(realm)
        {
        }

        public Option<T> GetById(Guid localId)
        {
            return Realm.FindOrNone<TR>(localId).Map(x => (T) x);
        }
    }
}
