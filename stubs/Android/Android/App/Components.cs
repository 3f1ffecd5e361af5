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
		public Application() { }
		public Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

		public virtual void OnCreate() { }
	}

	public partial class Activity : ContextThemeWrapper
	{
		public Activity() { }
		protected Activity(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

		public virtual Intent Intent { get; set; }

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnNewIntent(Intent intent) { }
		public virtual void OnBackPressed() { }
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
