// Stand-in for Mono.Android's Android.App components. Android creates them and calls their
// lifecycle; here the host stand-in (stubs/AndroidHost) does that.
using System;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
	public partial class Application : ContextWrapper
	{
		public Application() { Context = this; }
		public Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { Context = this; }

		public virtual void OnCreate() { }
	}

	public partial class Activity : ContextThemeWrapper
	{
		public Activity() { }
		protected Activity(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

		public virtual Intent Intent { get; set; }

		// As Android's, the base lifecycle methods tell the application's lifecycle callbacks.
		protected virtual void OnCreate(Bundle savedInstanceState) => Application?.DispatchActivity(c => c.OnActivityCreated(this, savedInstanceState));
		protected virtual void OnStart() => Application?.DispatchActivity(c => c.OnActivityStarted(this));
		protected virtual void OnResume() => Application?.DispatchActivity(c => c.OnActivityResumed(this));
		protected virtual void OnPause() => Application?.DispatchActivity(c => c.OnActivityPaused(this));
		protected virtual void OnStop() => Application?.DispatchActivity(c => c.OnActivityStopped(this));
		protected virtual void OnDestroy() => Application?.DispatchActivity(c => c.OnActivityDestroyed(this));
		protected virtual void OnNewIntent(Intent intent) { }
		// As Android's default back: the activity is finished.
		public virtual void OnBackPressed() => Finish();
	}

	public abstract partial class Service : ContextWrapper
	{
		protected Service() { }
		protected Service(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

		public virtual void OnCreate() { }
		public virtual void OnDestroy() { }
		public abstract IBinder OnBind(Intent intent);
	}
}

namespace Android.OS
{
	public interface IBinder : Android.Runtime.IJavaObject
	{
	}
}
