using System;
using Ralmetra.Core.Utils.Client;

namespace Ralmetra.Events.Viewer
{
    /// <summary>
    /// Requests the reader's page gets from outside its view model (gestures, keys).
    /// </summary>
    public static partial class ViewerEvents
    {
        /// <summary>
        /// A pinch outwards: the text grows by one font size step.
        /// </summary>
        public class IncreaseFontSize
        {
            private static readonly IncreaseFontSize Instance = new();

            private IncreaseFontSize()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        /// <summary>
        /// A pinch inwards: the text shrinks by one font size step.
        /// </summary>
        public class DecreaseFontSize
        {
            private static readonly DecreaseFontSize Instance = new();

            private DecreaseFontSize()
            {
            }

            public static void Publish() => EventsHub.Publish(Instance);
        }

        /// <summary>
        /// The reader hands the book over to the player: the ebook's id, and whether the ebook
        /// itself could not be opened (the player then opens without it).
        /// </summary>
        public class SwitchToPlayerRequest
        {
            private SwitchToPlayerRequest(Guid ebookId, bool openEbookFailed)
            {
                EbookId = ebookId;
                OpenEbookFailed = openEbookFailed;
            }

            public Guid EbookId { get; }

            public bool OpenEbookFailed { get; }

            public static void Publish(Guid ebookId, bool openEbookFailed) =>
                EventsHub.Publish(new SwitchToPlayerRequest(ebookId, openEbookFailed));
        }
    }
}
