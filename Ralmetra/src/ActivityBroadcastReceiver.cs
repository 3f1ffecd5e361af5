using System;
using Android.Content;
using Android.Runtime;
using Ralmetra.AudioServices;
using Ralmetra.Mobile.IoC;

namespace Ralmetra
{
	/// <summary>
	/// A receiver registered by an activity of the older app: holds the activity weakly (as
	/// FragmentBroadcastReceiver does its fragment), so a registered receiver does not keep a finished
	/// activity alive; TryExecute runs only while the activity is there and not finishing.
	/// </summary>
	public abstract class ActivityBroadcastReceiver<TActivity> : BroadcastReceiver where TActivity : global::Android.App.Activity
	{
		protected WeakReference<TActivity> _activity;

		protected TActivity Activity => _activity != null && _activity.TryGetTarget(out var activity) ? activity : null;

		protected IAndroidDialogService DialogService => IoCContainer.Instance.Resolve<IAndroidDialogService>();

		public ActivityBroadcastReceiver(IntPtr javaReference, JniHandleOwnership transfer)
			: base(javaReference, transfer)
		{
		}

		public ActivityBroadcastReceiver(TActivity activity)
		{
			_activity = new WeakReference<TActivity>(activity);
		}

		protected bool TryExecute(Action<TActivity> action)
		{
			var activity = Activity;
			if (activity != null && !activity.IsFinishing)
			{
				action(activity);
				return true;
			}
			return false;
		}
	}
}
