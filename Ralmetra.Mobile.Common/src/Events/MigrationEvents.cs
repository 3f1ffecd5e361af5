/*
 * Carries a directory path as an event object and sends it through the shared events hub.
 */
namespace Ralmetra.Mobile.Common.Events
{
    public static class MigrationEvents
    {
        public class SampleFound
        {
            public string Directory { get; }

            /// <summary>
            /// Private, so instances can only be created inside this class, through Publish.
            /// </summary>
            private SampleFound(string directory)
            {
                Directory = directory;
            }

            public static void Publish(string directory)
            {
                Core.Utils.Client.EventsHub.Publish(new SampleFound(directory));
            }
        }
    }
}
