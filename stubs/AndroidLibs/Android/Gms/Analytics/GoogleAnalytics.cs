// Stand-in for Google Analytics for Android's Android.Gms.Analytics.GoogleAnalytics (not served; needs Play services):
// one instance per application; keeps its dispatch period and dry-run flag and makes trackers. It sends nothing:
// the hits its trackers take are kept until DispatchLocalHits, which drops them.
using System.Collections.Generic;
using Android.Content;

namespace Android.Gms.Analytics
{
	public class GoogleAnalytics : Java.Lang.Object
	{
		static GoogleAnalytics _instance;
		static readonly object Sync = new object();

		internal readonly List<IDictionary<string, string>> LocalHits = new List<IDictionary<string, string>>();

		GoogleAnalytics() { }

		public static GoogleAnalytics GetInstance(Context context)
		{
			lock (Sync)
			{
				return _instance ??= new GoogleAnalytics();
			}
		}

		public int LocalDispatchPeriod { get; private set; } = 1800;

		public bool IsDryRunEnabled { get; private set; }

		public void SetLocalDispatchPeriod(int dispatchPeriodInSeconds) => LocalDispatchPeriod = dispatchPeriodInSeconds;

		public void SetDryRun(bool dryRun) => IsDryRunEnabled = dryRun;

		public Tracker NewTracker(string trackingId) => new Tracker(this, trackingId);

		public void DispatchLocalHits()
		{
			lock (LocalHits)
				LocalHits.Clear();
		}
	}
}
