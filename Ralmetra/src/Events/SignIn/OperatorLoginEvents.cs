namespace Ralmetra.Events.SignIn
{
    using Core.Utils.Client;

    /// <summary>
    /// Messages of the operator sign-in page.
    /// </summary>
    public static class OperatorLoginEvents
    {
        /// <summary>The operator sign-in page was closed (signed in or not).</summary>
        public class OperatorLoginClosed
        {
            private static readonly OperatorLoginClosed Instance = new();

            private OperatorLoginClosed()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }
    }
}
