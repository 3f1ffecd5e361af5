// Stand-in for Xamarin.AndroidX.Fragment's AndroidX.Fragment.App.FragmentActivity: an activity that hosts
// fragments in the containers of its content view.
using System;
using Android.Runtime;

namespace AndroidX.Fragment.App
{
	public partial class FragmentActivity : Android.App.Activity
	{
		FragmentManager _supportFragmentManager;

		public FragmentActivity() { }
		protected FragmentActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public FragmentManager SupportFragmentManager => _supportFragmentManager ??= new FragmentManager(this, null);
	}
}
