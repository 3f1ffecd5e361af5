// Stand-in for Mono.Android's Android.Content.Context family: a context keeps its base context
// (the host stand-in gives each Application, Activity and Service one), as Android's do.
using System;

namespace Android.Content
{
	public abstract partial class Context : Java.Lang.Object
	{
		protected Context() { }
		protected Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }
	}

	public partial class ContextWrapper : Context
	{
		public ContextWrapper() { }
		public ContextWrapper(Context baseContext) { BaseContext = baseContext; }
		protected ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

		public Context BaseContext { get; private set; }

		protected virtual void AttachBaseContext(Context @base)
		{
			BaseContext = @base;
		}
	}

	public partial class Intent : Java.Lang.Object
	{
		public Intent() { }
		public Intent(string action) { Action = action; }

		public string Action { get; set; }
	}

	public partial class IntentFilter : Java.Lang.Object
	{
	}

	public abstract partial class BroadcastReceiver : Java.Lang.Object
	{
		protected BroadcastReceiver() { }
		protected BroadcastReceiver(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

		public abstract void OnReceive(Context context, Intent intent);
	}

	public abstract partial class ContentProvider : Java.Lang.Object
	{
		protected ContentProvider() { }
		protected ContentProvider(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

		public abstract bool OnCreate();
	}
}
