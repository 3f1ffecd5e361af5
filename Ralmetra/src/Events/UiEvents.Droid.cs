using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Events
{
    public static partial class UiEvents
    {
        /// <summary>
        /// The on-screen keyboard's height changed (in scaled units; 0 when it closed).
        /// </summary>
        public class KeyboardHeightChanged
        {
            private KeyboardHeightChanged(int newHeight)
            {
                NewHeight = newHeight;
            }

            public int NewHeight { get; }

            public static void Publish(int newHeight) => EventsHub.Publish(new KeyboardHeightChanged(newHeight));
        }

        /// <summary>
        /// The main view came back to the screen (its activity resumed).
        /// </summary>
        public class MainViewResume
        {
            private static readonly MainViewResume Instance = new();

            private MainViewResume()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        /// <summary>
        /// The main view's activity was destroyed.
        /// </summary>
        public class MainViewDestroyed
        {
            private static readonly MainViewDestroyed Instance = new();

            private MainViewDestroyed()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }
    }
}
