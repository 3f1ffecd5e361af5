// Stand-in for Mono.Android's Android.Content.BroadcastReceiver: Context.SendBroadcast calls
// OnReceive of the receivers registered with a filter that matches the intent's action.
using System;

namespace Android.Content
{
	public abstract partial class BroadcastReceiver : Java.Lang.Object
	{
		protected BroadcastReceiver() { }
		protected BroadcastReceiver(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

		public abstract void OnReceive(Context context, Intent intent);
	}
}
