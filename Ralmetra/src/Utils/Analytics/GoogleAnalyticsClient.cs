/*
 * Wraps the Android Google Analytics SDK. The constructor takes the GoogleAnalytics instance for
 * the given Context, creates one Tracker for the tracking ID with exception reporting on, and
 * starts in dry-run mode, so hits are not delivered until SendDataEnabled is set true. Each
 * SendEvent overload and SendScreenView logs at debug level, builds a hit, sends it through the
 * tracker, and then dispatches local hits at once instead of waiting for the periodic dispatch.
 */
using Android.Content;
using Android.Gms.Analytics;
using Android.Gms.Analytics.HitBuilders;
using Ralmetra.Utils.Analytics;
using Ralmetra.Core.Utils.Diag;

namespace Ralmetra.Utils.Analytics
{
	using Log = Ralmetra.Core.Utils.Diag.Log;
	public class GoogleAnalyticsClient : IGoogleAnalyticsClient {
		const string Tag="GoogleAnalyticsClient";
		private Tracker tracker;
		private GoogleAnalytics gaInstance;
		private string trackingID;

		public GoogleAnalyticsClient(string trackingID, Context context)
		{
			this.trackingID = trackingID;

			gaInstance = GoogleAnalytics.GetInstance(context);

			// set local dispatch to 10 seconds
			gaInstance.SetLocalDispatchPeriod(10);

			// Reads the field through the TrackingID property, so the field must be assigned
			// before this line.
			tracker = gaInstance.NewTracker(TrackingID);

			tracker.EnableExceptionReporting(true);

			// Turns dry run on, so hits are built and sent to the SDK but not delivered.
			SendDataEnabled = false;
		}

		/// <summary>
		/// Inverts the SDK's dry-run flag: setting true turns dry run off.
		/// </summary>
		public bool SendDataEnabled
		{
			get {
				return !gaInstance.IsDryRunEnabled;
			}
			set {
				gaInstance.SetDryRun (!value);
			}
		}

		public string TrackingID
		{
			get {
				return trackingID;
			}
		}

		public void SendEvent (string category, string action)
		{
			Log.log (LogLevel.DEBUG, this, "SendEvent category={0} action={1}", category, action);
			EventBuilder eb = new EventBuilder ();
			eb.SetCategory (category);
			eb.SetAction (action);
			tracker.Send (eb.Build ());
			// force dispatch
			gaInstance.DispatchLocalHits ();
		}

		public void SendEvent (string category, string action, string label)
		{
			Log.log (LogLevel.DEBUG, this, "SendEvent category={0} action={1} label={2}",category, action, label);
			EventBuilder eb = new EventBuilder ();
			eb.SetCategory (category);
			eb.SetAction (action);
			eb.SetLabel (label);
			tracker.Send (eb.Build ());
			// force dispatch
			gaInstance.DispatchLocalHits ();
		}

		public void SendEvent (string category, string action, string label, long value)
		{
			Log.log (LogLevel.DEBUG, this, "SendEvent category={0} action={1} label={2} value={3}",category, action, label, value);
			EventBuilder eb = new EventBuilder ();
			eb.SetCategory (category);
			eb.SetAction (action);
			eb.SetLabel (label);
			eb.SetValue (value);
			tracker.Send (eb.Build ());
			// force dispatch
			gaInstance.DispatchLocalHits ();
		}

		public void SendScreenView (string screenName)
		{
			Log.log (LogLevel.DEBUG, this, "SendScreenView screenName={0}", screenName);
			// The screen name is set on the tracker itself, so it is also attached to later hits
			// from this tracker, including events.
			tracker.SetScreenName (screenName);
			tracker.Send (new ScreenViewBuilder().Build ());
			// force dispatch
			gaInstance.DispatchLocalHits ();
		}
	}
}
