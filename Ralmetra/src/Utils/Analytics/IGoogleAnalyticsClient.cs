/*
 * Abstracts analytics: a switch for real delivery, the tracking ID, events with optional label and
 * value, and screen views.
 */
namespace Ralmetra.Utils.Analytics
{
	public interface IGoogleAnalyticsClient
	{
		bool SendDataEnabled { get; set; }
		string TrackingID { get; }
		void SendEvent (string category, string action);
		void SendEvent (string category, string action, string label);
		void SendEvent (string category, string action, string label, long value);
		void SendScreenView (string screenName);
	}
}
