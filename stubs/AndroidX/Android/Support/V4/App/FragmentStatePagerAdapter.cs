// Stand-in for the Support Library's Android.Support.V4.App.FragmentStatePagerAdapter: a pager adapter whose pages
// are fragments, added into the pager (by its id) when instantiated and removed when destroyed; the primary page's
// fragment is the visible one.
using System;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Views;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;

namespace Android.Support.V4.App
{
	public abstract class FragmentStatePagerAdapter : PagerAdapter
	{
		readonly FragmentManager _fragmentManager;
		FragmentTransaction _transaction;
		Fragment _primary;

		protected FragmentStatePagerAdapter(FragmentManager fm)
		{
			_fragmentManager = fm;
		}

		protected FragmentStatePagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public abstract Fragment GetItem(int position);

		public override void StartUpdate(ViewGroup container)
		{
			if (container.Id == Android.Views.View.NoId)
				throw new Java.Lang.IllegalStateException("ViewPager with adapter " + this + " requires a view id");
		}

		public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
		{
			var fragment = GetItem(position);
			fragment.UserVisibleHint = false;
			(_transaction ??= _fragmentManager.BeginTransaction()).Add(container.Id, fragment);
			return fragment;
		}

		public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object)
		{
			(_transaction ??= _fragmentManager.BeginTransaction()).Remove((Fragment)@object);
		}

		public override void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object)
		{
			var fragment = (Fragment)@object;
			if (fragment == _primary)
				return;
			if (_primary != null)
				_primary.UserVisibleHint = false;
			fragment.UserVisibleHint = true;
			_primary = fragment;
		}

		public override void FinishUpdate(ViewGroup container)
		{
			_transaction?.CommitAllowingStateLoss();
			_transaction = null;
		}

		public override bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object) => ((Fragment)@object).View == view;
	}
}
