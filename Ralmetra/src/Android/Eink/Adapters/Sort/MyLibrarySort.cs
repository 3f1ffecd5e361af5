/*
 * Sorts an original list and a working list with the same argument-dependent comparison and
 * returns both results together. AbstractSorter turns a subclass's three-argument compare delegate
 * into a Comparer bound to one sort argument and feeds it to a LINQ OrderBy. UserItemSort supplies
 * that delegate for user items, ordering by name or text, or by creation date.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Content;
using Android.Util;
using Android.Widget;
using Android.Runtime;

using Ralmetra.Core.Utils.Diag;
using Ralmetra.Reader.Db.UserItems;
using Ralmetra.Reader.Db.SearchExtension.UserItems;

namespace Ralmetra.Android.Eink.Adapters.Sort
{
    /// <summary>
    /// Result holder; both fields stay null when sort receives a null argument.
    /// </summary>
    class SortedLists<T>
    {
        internal JavaList<T> orignalSorted;
        internal JavaList<T> itemsSorted;
    }

    abstract class AbstractSorter<T, S>
    {

        protected delegate int compare(T x, T y, S arg);

        protected abstract compare CompareDelegate { get; }

        /// <summary>
        /// A null argument returns the empty holder at once. Lists with fewer than two items are
        /// copied into a new JavaList without sorting, so both fields hold new lists rather than
        /// the caller's.
        /// </summary>
        internal SortedLists<T> sort(JavaList<T> original, JavaList<T> items, S arg)
        {
            var lists = new SortedLists<T>();
            if (arg == null)
                return lists;

            if (original != null && original.Count > 1)
                lists.orignalSorted = sortList(original, arg);
            else
                lists.orignalSorted = new JavaList<T>(original);

            if (items != null && items.Count > 1)
                lists.itemsSorted = sortList(items, arg);
            else
                lists.itemsSorted = new JavaList<T>(items);

            return lists;
        }

        private JavaList<T> sortList(JavaList<T> list, S arg)
        {
            var comparator = new UniformComparator(this, arg);
#pragma warning disable 612
            // OrderBy is a stable sort, so items that compare equal keep their input order.
            return new JavaList<T>(list.OrderBy(t => t, comparator));
#pragma warning restore 612
        }

        /// <summary>
        /// Adapts the delegate to Comparer&lt;T&gt; by capturing the sorter and the argument,
        /// because OrderBy's comparer receives only the two items.
        /// </summary>
        protected class UniformComparator : Comparer<T>
        {
            private S arg;

            private AbstractSorter<T, S> parent;

            internal UniformComparator(AbstractSorter<T, S> parent, S arg)
            {
                this.parent = parent;
                this.arg = arg;
            }

            public override int Compare(T x, T y)
            {
                return parent.CompareDelegate(x, y, arg);
            }
        }

    }

    class UserItemSort : AbstractSorter<IUserItem, UserItemSortOrder>
    {
        protected override compare CompareDelegate
        {
            get
            {
                return delegate(IUserItem x, IUserItem y, UserItemSortOrder sort)
                {
                    switch (sort)
                    {
                        // Both name orders use the same ascending comparison here. When x has no
                        // name, the two items' Text values are compared instead, even if y has a
                        // name.
                        case UserItemSortOrder.NAME_ASC:
                        case UserItemSortOrder.NAME_DESC:
                            if (!string.IsNullOrEmpty(x.Name))
                                return x.Name.CompareTo(y.Name);
                            return x.Text.CompareTo(y.Text);
                        case UserItemSortOrder.DATE_CREATED_ASC:
                        case UserItemSortOrder.DATE_CREATED_DESC:
                            // Both date orders likewise compare creation dates ascending.
                            return x.CreationDate.CompareTo(y.CreationDate);
                        // Any other order value throws, and the exception surfaces while OrderBy
                        // is enumerated inside sortList.
                        default:
                            throw new NotSupportedException(sort.ToString());
                    }
                };
            }
        }
    }
}
