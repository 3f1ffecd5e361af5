/*
 * Extension helpers over a Realm. Lookups by key or by predicate return Option instead of null.
 * Add, update and remove wrappers run inside a transaction, and the Using overloads dispose the
 * Realm after a callback. Every mutating helper goes through RunInTransaction, so each can be
 * called on its own or from inside an outer Write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Optional;
using Optional.Collections;
using Ralmetra.Core.Utils.Client.Extensions;
using Realms;

namespace Ralmetra.Mobile.Db.DataAccess
{
    public static class RealmExtensions
    {
        public static Option<T> FindOrNone<T>(this Realm realm, int key)
            where T : RealmObject
        {
            // Find returns null when no object has the key, and SomeNotNull turns that null into
            // None.
            return realm.Find<T>(key).SomeNotNull();
        }

        public static Option<T> FindOrNone<T>(this Realm realm, string key)
            where T : RealmObject
        {
            return realm.Find<T>(key).SomeNotNull();
        }
        
        public static Option<T> FindOrNone<T>(this Realm realm, Guid key)
            where T : RealmObject
        {
            // Guid keys are looked up by their string form, so the stored primary key must match
            // Guid.ToString()'s default lowercase, hyphenated format.
            return realm.Find<T>(key.ToString()).SomeNotNull();
        }
                
        public static Option<T> FirstOrNone<T>(this Realm realm, Expression<Func<T, bool>> predicate)
            where T : RealmObject
        {
            return realm
                .All<T>()
                .Where(predicate)
                .FirstOrNone();
        }

        /// <summary>
        /// Realm transactions cannot be nested. If a transaction is already open, the action runs
        /// in it and commits with the outer write; otherwise Write opens a transaction and commits
        /// it.
        /// </summary>
        public static void RunInTransaction(this Realm realm, Action action)
        {
            if (realm.IsInTransaction)
            {
                action.Invoke();
            }
            else
            {
                realm.Write(action);
            }
        }

        public static void AddInTransaction<T>(this Realm realm, IEnumerable<T> data)
            where T : RealmObject
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // The sequence is materialized once so it is not enumerated twice, and so empty input
            // returns without opening a transaction.
            var items = data.ToList();

            if (items.IsEmpty())
            {
                return;
            }

            realm.RunInTransaction(() =>
            {
                foreach (var item in items)
                {
                    realm.Add(item);
                }
            });
        }

        public static void UpdateInTransaction<T>(this Realm realm, T data)
            where T : RealmObject
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            realm.RunInTransaction(() =>
            {
                // Passing update true makes this an upsert: an object whose primary key already
                // exists replaces the stored one, and any other object is inserted.
                realm.Add(data, true);
            });
        }

        public static void RemoveInTransaction<T>(this Realm realm, T data)
            where T : RealmObject
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            realm.RunInTransaction(() =>
            {
                realm.Remove(data);
            });
        }
        
        /// <summary>
        /// The Realm is disposed on every path. An exception is logged and rethrown unchanged, and
        /// the Realm and its live objects are unusable afterwards.
        /// </summary>
        public static void Using(this Realm realm, Action<Realm> action)
        {
            try
            {
                action(realm);
            }
            catch (Exception e)
            {
                realm.LogDebug($"Using exception: {e}");
                throw;
            }
            finally
            {
                realm.Dispose();
            }
        }

        /// <summary>
        /// The result is returned after the Realm is closed, so it must not be a managed object or
        /// a live query from this Realm.
        /// </summary>
        public static T Using<T>(this Realm realm, Func<Realm, T> action)
        {
            try
            {
                return action(realm);
            }
            catch (Exception e)
            {
                realm.LogDebug($"Using exception: {e}");
                throw;
            }
            finally
            {
                realm.Dispose();
            }
        }
    }
}
