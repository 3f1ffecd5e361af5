/*
 * Publishes a UI restart request through EventsHub.
 */
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Mobile.Common.Requests;

public static class AppRequests
{
    public class RestartUiRequest
    {
        private RestartUiRequest() { }

        public static void Publish() => EventsHub.Publish(Instance);

        /// <summary>
        /// Holds no data, so one shared instance serves every Publish call.
        /// </summary>
        private static readonly RestartUiRequest Instance = new RestartUiRequest();
    }
}
