// Stand-in for Google Analytics for Android's Android.Gms.Analytics.Tracker (not served): takes hits (with the screen
// name set on it) into its analytics instance's local store, from which nothing is sent.
using System.Collections.Generic;

namespace Android.Gms.Analytics
{
	public class Tracker : Java.Lang.Object
	{
		readonly GoogleAnalytics _analytics;

		internal Tracker(GoogleAnalytics analytics, string trackingId)
		{
			_analytics = analytics;
			TrackingId = trackingId;
		}

		public string TrackingId { get; }

		public string ScreenName { get; private set; }

		public bool ExceptionReportingEnabled { get; private set; }

		public void EnableExceptionReporting(bool enable) => ExceptionReportingEnabled = enable;

		public void SetScreenName(string screenName) => ScreenName = screenName;

		public void Send(IDictionary<string, string> hit)
		{
			var stored = new Dictionary<string, string>(hit) { ["&tid"] = TrackingId };
			if (ScreenName != null)
				stored["&cd"] = ScreenName;
			lock (_analytics.LocalHits)
				_analytics.LocalHits.Add(stored);
		}
	}
}
