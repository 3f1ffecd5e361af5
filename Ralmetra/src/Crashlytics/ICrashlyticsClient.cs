/*
 * Crash reporting client that logs messages and sets a user identifier.
 */
namespace Ralmetra.Crashlytics;

public interface ICrashlyticsClient
{
    void Log(string message);

    void SetUserId(string identifier);
}
