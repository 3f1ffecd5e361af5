// Stand-in for Xamarin.Google.Android.Material's BottomNavigationView: a bottom bar of menu items that
// keeps its colours and tells its listeners when an item is selected or selected again.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;

namespace Google.Android.Material.BottomNavigation
{
	public partial class BottomNavigationView : global::Android.Widget.FrameLayout
	{
		IOnNavigationItemSelectedListener _selectedListener;
		IOnNavigationItemReselectedListener _reselectedListener;

		public BottomNavigationView(Context context) : base(context) { }
		protected BottomNavigationView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public ColorStateList ItemIconTintList { get; set; }

		public ColorStateList ItemTextColor { get; set; }

		public Drawable ItemBackground { get; set; }

		public IMenu Menu { get; } = new BottomNavigationMenu();

		public IMenuItem SelectedItem => ((BottomNavigationMenu)Menu).CheckedItem;

		public void SetOnNavigationItemSelectedListener(IOnNavigationItemSelectedListener listener) => _selectedListener = listener;

		public void SetOnNavigationItemReselectedListener(IOnNavigationItemReselectedListener listener) => _reselectedListener = listener;

		/// <summary>A tap on an item: a new item goes to the selected listener (which may refuse it), the current one to the reselected listener.</summary>
		public void Tap(IMenuItem item)
		{
			if (item == SelectedItem)
			{
				_reselectedListener?.OnNavigationItemReselected(item);
			}
			else if (_selectedListener == null || _selectedListener.OnNavigationItemSelected(item))
			{
				item.SetChecked(true);
			}
		}

		public interface IOnNavigationItemSelectedListener : IJavaObject
		{
			bool OnNavigationItemSelected(IMenuItem item);
		}

		public interface IOnNavigationItemReselectedListener : IJavaObject
		{
			void OnNavigationItemReselected(IMenuItem item);
		}
	}
}
