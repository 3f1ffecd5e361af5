using System;
using System.Collections.Generic;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Extensions;
using static Ralmetra.Mobile.Common.Events.AnalyticsEvents;

namespace Ralmetra.Mobile.Analytics;

/// <summary>
/// Base analytics client: from its creation on it receives every LogEvent and ScreenShown
/// published on the EventsHub, for the process's life; platform clients override the two virtual members to send them on.
/// </summary>
public abstract class AnalyticsClient : IAnalyticsClient
{
    /// <summary>
    /// Analytics keeps at most 100 characters of a string parameter value.
    /// </summary>
    private const int MaxStringValueLength = 100;

    protected AnalyticsClient()
    {
        EventsHub.EventsStream<LogEvent>().Subscribe(LogEvent);
        EventsHub.EventsStream<ScreenShown>().Subscribe(screen => SetScreenName(screen.ScreenName));
    }

    public void LogEvent(LogEvent logEvent) => LogEvent(logEvent.Name, logEvent.Parameters);

    protected virtual void LogEvent(string name, IDictionary<string, object> parameters) =>
        this.LogDebug($"LogEvent name={name} parameters={string.Join(", ", parameters)}");

    public virtual void SetScreenName(string name) => this.LogDebug($"SetScreenName name={name}");

    protected static string TrimStringValue(string value) =>
        value.Length <= MaxStringValueLength ? value : value.Substring(0, MaxStringValueLength);
}
