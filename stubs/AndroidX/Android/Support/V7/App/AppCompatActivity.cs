// Stand-in for the Support Library's Android.Support.V7.App.AppCompatActivity: AndroidX's AppCompatActivity under its
// older name, with the support loader manager the older app's activities keep their loaders in and the object it
// keeps across a configuration change (this host does not recreate activities, so none comes back).
using System;
using Android.Runtime;

namespace Android.Support.V7.App
{
	public class AppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
	{
		Android.Support.V4.App.LoaderManager _loaderManager;

		public AppCompatActivity() { }
		protected AppCompatActivity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public Android.Support.V4.App.LoaderManager SupportLoaderManager => _loaderManager ??= new Android.Support.V4.App.LoaderManager();

		public virtual Java.Lang.Object OnRetainCustomNonConfigurationInstance() => null;

		public Java.Lang.Object LastCustomNonConfigurationInstance => null;
	}
}
