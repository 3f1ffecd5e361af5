// Stand-in for Xamarin.AndroidX.AppCompat's AndroidX.AppCompat.App.AppCompatActivity: an activity with
// the support fragment manager; no action bar or theme is drawn.
using System;
using Android.Runtime;

namespace AndroidX.AppCompat.App
{
	public partial class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
	{
		public AppCompatActivity() { }
		protected AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}
}
