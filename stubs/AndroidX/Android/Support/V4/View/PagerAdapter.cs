// Stand-in for the Support Library's Android.Support.V4.View.PagerAdapter: the pages of a ViewPager. The pager
// asks it for the page objects around its current item and tells it which one is primary; NotifyDataSetChanged
// makes the pager ask again.
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Support.V4.View
{
	public abstract class PagerAdapter : Java.Lang.Object
	{
		public const int PositionUnchanged = -1;
		public const int PositionNone = -2;

		internal event Action DataSetChanged;

		protected PagerAdapter() { }
		protected PagerAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public abstract int Count { get; }

		public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);

		public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) =>
			throw new Java.Lang.UnsupportedOperationException("Required method instantiateItem was not overridden");

		public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) =>
			throw new Java.Lang.UnsupportedOperationException("Required method destroyItem was not overridden");

		public virtual void StartUpdate(ViewGroup container) { }

		public virtual void FinishUpdate(ViewGroup container) { }

		public virtual void SetPrimaryItem(ViewGroup container, int position, Java.Lang.Object @object) { }

		public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;

		public virtual IParcelable SaveState() => null;

		public virtual void RestoreState(IParcelable state, Java.Lang.ClassLoader loader) { }

		public virtual void NotifyDataSetChanged() => DataSetChanged?.Invoke();
	}
}
