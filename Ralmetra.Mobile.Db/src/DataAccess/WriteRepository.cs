/*
 * Adds id-based changes to the read repository: Write finds the object by localId and runs the
 * action inside a transaction.
 */
using System;
using Optional;
using Ralmetra.Mobile.Db.Models;
using Realms;

namespace Ralmetra.Mobile.Db.DataAccess
{
    internal abstract class WriteRepository<T, TR> : ReadRepository<T, TR>, IWriteRepository<T>
        where TR : RealmObject, T
        where T : IPersistedItem
    {
        protected WriteRepository(Realm realm) : base(realm)
        {
        }

        /// <summary>
        /// Nothing happens when no object has that id.
        /// </summary>
        public void Write(Guid localId, Action<T> action) =>
            Realm.RunInTransaction(() => FindById(localId).MatchSome(action));

        protected Option<TR> FindById(Guid localId) => Realm.FindOrNone<TR>(localId);
    }
}
