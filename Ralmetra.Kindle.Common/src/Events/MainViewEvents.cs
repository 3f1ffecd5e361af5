using Ralmetra.Kindle.Utils.Client;

namespace Ralmetra.Kindle.Common.Events
{
    public static class MainViewEvents
    {
        /// <summary>The main window was shown.</summary>
        public sealed class NavigatedToMainView
        {
            private static readonly NavigatedToMainView Instance = new NavigatedToMainView();

            private NavigatedToMainView()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }
    }
}
