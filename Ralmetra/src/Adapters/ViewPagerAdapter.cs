/*
 * Builds pager pages from a list of fragment types, creating each page from the Java class name of
 * the type at its position and leaving page state to the base state pager adapter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Support.V4.App;
using Android.Views;

using Java.Lang;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace Ralmetra.Adapters
{
    public class ViewPagerAdapter : FragmentStatePagerAdapter
    {
        private readonly Context _context;
        private readonly FragmentManager _fragmentManager;

        public ViewPagerAdapter(Context context, FragmentManager fm, IList<Type> tabs) : base(fm)
        {
            _fragmentManager = fm;
            _context = context;

            Tabs = tabs;
        }

        public override int Count
        {
            get { return Tabs.Count(); }
        }

        public IList<Type> Tabs { get; private set; }

        public override Fragment GetItem(int position)
        {
            var type = Tabs.ElementAt(position);
            // Class.FromType maps the managed type to its Java class, whose name Instantiate uses
            // to create the fragment.
            var tag = Class.FromType(type);

            return Fragment.Instantiate(_context, tag.Name);
        }

        public Fragment GetTabView(int position)
        {
            // Indexes the manager's own fragment list directly, returning null when the manager,
            // its list or that index is missing.
            return     _fragmentManager == null || _fragmentManager.Fragments == null || position >= _fragmentManager.Fragments.Count
                    ? null
                    : _fragmentManager.Fragments[position] as Fragment;
        }

        public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
        {
            var result = base.InstantiateItem(container, position) as Fragment;
            // If the first call yields no Fragment, it is called once more and the result cast,
            // which throws if it still isn't one.
            if (result == null)
                result = (Fragment)base.InstantiateItem(container, position);
            return result;
        }
    }
}
