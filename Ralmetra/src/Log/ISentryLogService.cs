/*
 * Log service tied to Sentry, with Init and a hook that configures Sentry's MAUI options.
 */
using Ralmetra.Core.Utils.Client.Log;
using Sentry.Maui;

namespace Ralmetra.Log
{
    public interface ISentryLogService : ILogService, IDisposable
    {
        void Init();

        void SetupSentry(SentryMauiOptions options);
    }
}
