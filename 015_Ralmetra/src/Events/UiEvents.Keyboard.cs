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
    }
}
