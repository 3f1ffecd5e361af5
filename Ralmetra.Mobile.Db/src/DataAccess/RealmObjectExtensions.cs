/*
 * Runs an action in a transaction on the Realm that owns a managed object.
 */
using System;
using Realms;

namespace Ralmetra.Mobile.Db.DataAccess
{
    public static class RealmObjectExtensions
    {
        public static void Write(this RealmObject ro, Action action)
        {
            ro.Realm.RunInTransaction(action);
        }
    }
}
