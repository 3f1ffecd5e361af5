/*
 * Tracks whether the network is up for an activity and raises NetworkToggle when connectivity
 * changes. The constructor reads the current state and builds a receiver for connectivity
 * broadcasts; OnResume and OnPause register and unregister it, so they must be called in pairs.
 * Each broadcast passes through OnNetworkToggle, which keeps the last known state and raises the
 * event only on a change.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;

namespace Ralmetra.Utils
{
	public class NetworkStateHandler
	{
		class NetworkStateChangedBroadcastReceiver : BroadcastReceiver
		{
			NetworkStateHandler _handler;

			public NetworkStateChangedBroadcastReceiver(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
			{
			}

			public NetworkStateChangedBroadcastReceiver(NetworkStateHandler handler)
			{
				_handler = handler;
			}

			public override void OnReceive(Context context, Intent intent)
			{
				if (intent.Action == ConnectivityManager.ConnectivityAction)
				{
					var info = (NetworkInfo)intent.GetParcelableExtra(ConnectivityManager.ExtraNetworkInfo);

					var type = info.TypeName;
					var subType = info.SubtypeName;

					// The up state comes from the no-connectivity extra, which is false when
					// absent, so a broadcast without it counts as up.
					bool noConnectivity = intent.GetBooleanExtra(ConnectivityManager.ExtraNoConnectivity, false);
					_handler.OnNetworkToggle(!noConnectivity);
				}
			}
		}

		public event Action<bool> NetworkToggle;

		/// <summary>
		/// Held weakly; Activity returns null once the activity has been collected, and OnPause or
		/// OnResume would then throw.
		/// </summary>
		private WeakReference<Activity> _activity;

		private IntentFilter _networkStateChangedFilter;

		private BroadcastReceiver _networkStateIntentReceiver;

		/// <summary>
		/// Stays null when there was no active network at construction.
		/// </summary>
		private bool? _isNetworkUp;

		public bool? IsNetworkUp
		{
			get
			{
				return _isNetworkUp;
			}
		}

		public Activity Activity
		{
			get
			{
				Activity act = null;
				_activity.TryGetTarget(out act);
				return act;
			}
		}

		public NetworkStateHandler(Activity activity)
		{
			_activity = new WeakReference<Activity>(activity);

			var info = ((ConnectivityManager)activity.GetSystemService(Context.ConnectivityService)).ActiveNetworkInfo;

			if (info != null)
			{
				_isNetworkUp = info.IsAvailable;
			}

			_networkStateChangedFilter = new IntentFilter();
			_networkStateChangedFilter.AddAction(ConnectivityManager.ConnectivityAction);
			_networkStateIntentReceiver = new NetworkStateChangedBroadcastReceiver(this);
		}

		public void OnPause()
		{
			Activity.UnregisterReceiver(_networkStateIntentReceiver);
		}

		public void OnResume()
		{
			Activity.RegisterReceiver(_networkStateIntentReceiver, _networkStateChangedFilter);
		}

		private void OnNetworkToggle(bool up)
		{
			// While the state is null, any value differs from it, so the first broadcast always
			// raises the event.
			if (up == _isNetworkUp)
			{
				return;
			}

			_isNetworkUp = up;

			NetworkToggle?.Invoke(up);
		}
	}
}
