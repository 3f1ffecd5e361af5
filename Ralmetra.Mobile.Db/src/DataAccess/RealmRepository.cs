/*
 * Base class for repositories bound to one Realm. Its protected add, update, remove and clear
 * helpers each join an open transaction or start a new one.
 */
using System.Collections.Generic;
using Realms;

namespace Ralmetra.Mobile.Db.DataAccess
{
    internal abstract class RealmRepository : IRealmRepository
    {
        protected RealmRepository(Realm realm)
        {
            Realm = realm;
        }

        protected Realm Realm { get; }

        protected void Write(System.Action action) => Realm.RunInTransaction(action);

        protected void Add<T>(IEnumerable<T> data)
            where T : RealmObject
        {
            Realm.AddInTransaction(data);
        }

        protected virtual void Update<T>(T data)
            where T : RealmObject
        {
            Realm.UpdateInTransaction(data);
        }

        protected void Remove<T>(T data)
            where T : RealmObject
        {
            Realm.RemoveInTransaction(data);
        }
        
        /// <summary>
        /// Removes every T in the Realm, not only objects this repository added; subclasses may
        /// override it.
        /// </summary>
        protected virtual void Clear<T>()
            where T : RealmObject
        {
            Write(() =>
            {
                Realm.RemoveAll<T>();
            });
        }
    }
}
