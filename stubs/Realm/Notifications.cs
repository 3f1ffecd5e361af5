// Stand-in for Realm .NET (Realms): change notifications on query results.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace Realms
{
    public delegate void NotificationCallbackDelegate<in T>(IRealmCollection<T> sender, ChangeSet changes, Exception error);

    /// <summary>What changed in a result between two commits: indices of removed rows in the old result, of new rows in the new one.</summary>
    public class ChangeSet
    {
        internal ChangeSet(int[] insertedIndices, int[] deletedIndices)
        {
            InsertedIndices = insertedIndices;
            DeletedIndices = deletedIndices;
        }

        public int[] InsertedIndices { get; }

        public int[] DeletedIndices { get; }
    }

    public interface IRealmCollection<out T> : IReadOnlyList<T>
    {
        /// <summary>
        /// The callback gets the current result at once with null changes, then after every commit
        /// that inserts rows into or deletes rows from the result. Disposing the token stops it.
        /// </summary>
        IDisposable SubscribeForNotifications(NotificationCallbackDelegate<T> callback);
    }

    internal interface INotificationSubscription
    {
        void Evaluate();
    }

    public static class RealmCollectionExtensions
    {
        private static readonly ConditionalWeakTable<object, RealmStore> Roots = new ConditionalWeakTable<object, RealmStore>();

        internal static void Register(object root, RealmStore store) => Roots.AddOrUpdate(root, store);

        public static IRealmCollection<T> AsRealmCollection<T>(this IQueryable<T> query)
        {
            var finder = new RootFinder();
            finder.Visit(query.Expression);
            if (finder.Store == null)
            {
                throw new ArgumentException("The query does not come from Realm.All<T>().", nameof(query));
            }

            return new RealmCollection<T>(query, finder.Store);
        }

        public static IDisposable SubscribeForNotifications<T>(this IQueryable<T> results, NotificationCallbackDelegate<T> callback)
            => results.AsRealmCollection().SubscribeForNotifications(callback);

        private sealed class RootFinder : ExpressionVisitor
        {
            public RealmStore Store;

            protected override Expression VisitConstant(ConstantExpression node)
            {
                if (node.Value != null && Roots.TryGetValue(node.Value, out var store))
                {
                    Store = store;
                }

                return node;
            }
        }

        private sealed class RealmCollection<T> : IRealmCollection<T>
        {
            private readonly IQueryable<T> _query;
            private readonly RealmStore _store;

            public RealmCollection(IQueryable<T> query, RealmStore store)
            {
                _query = query;
                _store = store;
            }

            public int Count => _query.Count();

            public T this[int index] => _query.ElementAt(index);

            public IEnumerator<T> GetEnumerator() => _query.GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            public IDisposable SubscribeForNotifications(NotificationCallbackDelegate<T> callback)
            {
                var subscription = new Subscription(this, callback);
                _store.Subscribe(subscription);
                callback(this, null, null);
                return subscription;
            }

            private sealed class Subscription : INotificationSubscription, IDisposable
            {
                private readonly RealmCollection<T> _collection;
                private readonly NotificationCallbackDelegate<T> _callback;
                private long[] _rows;

                public Subscription(RealmCollection<T> collection, NotificationCallbackDelegate<T> callback)
                {
                    _collection = collection;
                    _callback = callback;
                    _rows = Rows();
                }

                private long[] Rows() => _collection._query.ToList().Select(o => ((RealmObjectBase)(object)o).RowId).ToArray();

                public void Evaluate()
                {
                    var rows = Rows();
                    var deleted = Enumerable.Range(0, _rows.Length).Where(i => !rows.Contains(_rows[i])).ToArray();
                    var inserted = Enumerable.Range(0, rows.Length).Where(i => !_rows.Contains(rows[i])).ToArray();
                    _rows = rows;
                    if (deleted.Length > 0 || inserted.Length > 0)
                    {
                        _callback(_collection, new ChangeSet(inserted, deleted), null);
                    }
                }

                public void Dispose() => _collection._store.Unsubscribe(this);
            }
        }
    }
}
