// Stand-in for Cheesebaron's ViewPagerIndicator IconPageIndicator (not served): a row of one icon per page of the
// pager it is set on (the adapter's icons), the current page's icon selected; it follows the pager's page changes
// and passes them on through PageSelected. Nothing is drawn.
using System;
using Android.Content;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Util;
using Android.Widget;
using DK.Ostebaronen.Droid.ViewPagerIndicator.Interfaces;

namespace DK.Ostebaronen.Droid.ViewPagerIndicator
{
	public class IconPageIndicator : HorizontalScrollView
	{
		readonly LinearLayout _icons;
		ViewPager _viewPager;

		public IconPageIndicator(Context context) : this(context, null) { }

		public IconPageIndicator(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			_icons = new LinearLayout(context);
			AddView(_icons);
		}

		protected IconPageIndicator(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public event EventHandler<ViewPager.PageSelectedEventArgs> PageSelected;

		public int SelectedIndex { get; private set; }

		public void SetViewPager(ViewPager view)
		{
			if (_viewPager == view)
				return;
			if (_viewPager != null)
				_viewPager.PageSelected -= OnPageSelected;
			if (view.Adapter == null)
				throw new Java.Lang.IllegalStateException("ViewPager does not have adapter instance.");
			_viewPager = view;
			_viewPager.PageSelected += OnPageSelected;
			NotifyDataSetChanged();
		}

		public void NotifyDataSetChanged()
		{
			_icons.RemoveAllViews();
			var adapter = (IIconPageAdapter)_viewPager.Adapter;
			for (var i = 0; i < adapter.Count; i++)
			{
				var icon = new ImageView(Context);
				icon.SetImageResource(adapter.GetIconResId(i));
				_icons.AddView(icon);
			}
			SetCurrentItem(_viewPager.CurrentItem);
		}

		public void SetCurrentItem(int item)
		{
			SelectedIndex = item;
			for (var i = 0; i < _icons.ChildCount; i++)
				_icons.GetChildAt(i).Selected = i == item;
			_viewPager.SetCurrentItem(item);
		}

		void OnPageSelected(object sender, ViewPager.PageSelectedEventArgs e)
		{
			SelectedIndex = e.Position;
			for (var i = 0; i < _icons.ChildCount; i++)
				_icons.GetChildAt(i).Selected = i == e.Position;
			PageSelected?.Invoke(this, e);
		}
	}
}
