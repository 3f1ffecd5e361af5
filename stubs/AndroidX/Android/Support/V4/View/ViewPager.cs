// Stand-in for the Support Library's Android.Support.V4.View.ViewPager: shows one page of its adapter at a time.
// It keeps the pages within OffscreenPageLimit of the current item instantiated (destroying the others), makes the
// current one primary, and tells its listeners of each page selected (SetCurrentItem; a front end's swipe calls it
// too). Nothing is drawn or animated.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.View
{
	public partial class ViewPager : ViewGroup
	{
		readonly Dictionary<int, Java.Lang.Object> _items = new Dictionary<int, Java.Lang.Object>();
		readonly List<IOnPageChangeListener> _listeners = new List<IOnPageChangeListener>();
		PagerAdapter _adapter;
		int _offscreenPageLimit = 1;

		public ViewPager(Context context) : base(context) { }
		public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected ViewPager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public event EventHandler<PageSelectedEventArgs> PageSelected;

		public PagerAdapter Adapter
		{
			get => _adapter;
			set
			{
				if (_adapter != null)
				{
					_adapter.DataSetChanged -= OnDataSetChanged;
					DestroyAll();
				}
				_adapter = value;
				CurrentItem = 0;
				if (_adapter != null)
				{
					_adapter.DataSetChanged += OnDataSetChanged;
					Populate();
				}
			}
		}

		public int CurrentItem { get; private set; }

		/// <summary>How many pages each side of the current one stay instantiated (at least 1, as Android's).</summary>
		public int OffscreenPageLimit
		{
			get => _offscreenPageLimit;
			set
			{
				_offscreenPageLimit = Math.Max(1, value);
				Populate();
			}
		}

		public void SetCurrentItem(int item, bool smoothScroll) => SetCurrentItem(item);

		public void SetCurrentItem(int item)
		{
			if (_adapter == null || _adapter.Count == 0)
				return;
			item = Math.Max(0, Math.Min(item, _adapter.Count - 1));
			var changed = item != CurrentItem;
			CurrentItem = item;
			Populate();
			if (changed)
			{
				foreach (var listener in _listeners.ToList())
					listener.OnPageSelected(item);
				PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
			}
		}

		public void AddOnPageChangeListener(IOnPageChangeListener listener) => _listeners.Add(listener);

		public void RemoveOnPageChangeListener(IOnPageChangeListener listener) => _listeners.Remove(listener);

		void OnDataSetChanged()
		{
			foreach (var entry in _items.ToList())
			{
				var position = _adapter.GetItemPosition(entry.Value);
				if (position == PagerAdapter.PositionNone || entry.Key >= _adapter.Count)
				{
					_items.Remove(entry.Key);
					_adapter.StartUpdate(this);
					_adapter.DestroyItem(this, entry.Key, entry.Value);
					_adapter.FinishUpdate(this);
				}
			}
			if (CurrentItem >= _adapter.Count)
				CurrentItem = Math.Max(0, _adapter.Count - 1);
			Populate();
		}

		void Populate()
		{
			if (_adapter == null)
				return;
			_adapter.StartUpdate(this);
			var first = Math.Max(0, CurrentItem - _offscreenPageLimit);
			var last = Math.Min(_adapter.Count - 1, CurrentItem + _offscreenPageLimit);
			foreach (var entry in _items.Where(entry => entry.Key < first || entry.Key > last).ToList())
			{
				_items.Remove(entry.Key);
				_adapter.DestroyItem(this, entry.Key, entry.Value);
			}
			for (var position = first; position <= last; position++)
			{
				if (!_items.ContainsKey(position))
					_items[position] = _adapter.InstantiateItem(this, position);
			}
			if (_items.TryGetValue(CurrentItem, out var primary))
				_adapter.SetPrimaryItem(this, CurrentItem, primary);
			_adapter.FinishUpdate(this);
		}

		void DestroyAll()
		{
			_adapter.StartUpdate(this);
			foreach (var entry in _items.ToList())
				_adapter.DestroyItem(this, entry.Key, entry.Value);
			_items.Clear();
			_adapter.FinishUpdate(this);
		}

		public interface IOnPageChangeListener : IJavaObject
		{
			void OnPageScrollStateChanged(int state);

			void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels);

			void OnPageSelected(int position);
		}

		public class PageSelectedEventArgs : EventArgs
		{
			public PageSelectedEventArgs(int position) { Position = position; }

			public int Position { get; }
		}
	}
}
