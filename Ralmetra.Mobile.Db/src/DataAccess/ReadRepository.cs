/*
 * Looks up stored Realm objects of type TR, either by local id or all at once, and hands them out
 * cast to the interface type T.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Optional;
using Realms;

namespace Ralmetra.Mobile.Db.DataAccess
{
    internal abstract class ReadRepository<T, TR> : RealmRepository, IReadRepository<T>
        where T : Models.IPersistedItem where TR : RealmObject, T
    {
        protected ReadRepository(Realm realm) : base(realm)
        {
        }

        public Option<T> GetById(Guid localId)
        {
            Option<TR> option = Realm.FindOrNone<TR>(localId);
            return option.Map(x => (T) x);
        }
        
        public IEnumerable<T> GetAll()
        {
            // ToList materializes every object up front, so only the casts run lazily.
            var all = Realm
                .All<TR>()
                .ToList();
            return all.Select(x => (T) x);
        }
    }
}
