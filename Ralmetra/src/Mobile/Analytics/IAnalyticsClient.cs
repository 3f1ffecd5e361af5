/*
 * Sends analytics events and sets the screen name; LogEvent resolves through the static import of
 * AnalyticsEvents.
 */
using static Ralmetra.Mobile.Common.Events.AnalyticsEvents;

namespace Ralmetra.Mobile.Analytics;

public interface IAnalyticsClient
{
    void LogEvent(LogEvent logEvent);

    void SetScreenName(string name);
}
