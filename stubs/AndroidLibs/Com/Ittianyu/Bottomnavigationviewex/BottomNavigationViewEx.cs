// Stand-in for the BottomNavigationViewEx binding's Com.Ittianyu.Bottomnavigationviewex.BottomNavigationViewEx:
// Material's bottom bar with more styling (the head uses the bar's own members only).
using System;
using Android.Content;
using Android.Runtime;

namespace Com.Ittianyu.Bottomnavigationviewex
{
	public partial class BottomNavigationViewEx : Google.Android.Material.BottomNavigation.BottomNavigationView
	{
		public BottomNavigationViewEx(Context context) : base(context) { }
		protected BottomNavigationViewEx(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}
}
