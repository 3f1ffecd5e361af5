/*
 * Player-view events published on the shared events hub, creatable only through Publish because
 * the constructors are private. PlayerViewOnAppearing reuses one static instance. The events
 * carrying ids build a new object on each call and pass the ids through unchecked, so an empty
 * Guid reaches subscribers as is.
 */
namespace Ralmetra.Events.Player;

using System;
using Controls;
using Core.Utils.Client;

public static class PlayerViewEvents
{
    public class PlayerClosed
    {
        PlayerClosed(Guid documentId, Guid audiobookId)
        {
            DocumentId = documentId;
            AudiobookId = audiobookId;
        }

        public Guid DocumentId { get; }
        public Guid AudiobookId { get; }

        public static void Publish(Guid documentId, Guid audiobookId){
            EventsHub.Publish(new PlayerClosed(documentId, audiobookId));
        }
    }

    public class PlayerResume
    {
        PlayerResume(Guid publicationId)
        {
            PublicationId = publicationId;
        }

        public Guid PublicationId { get; }

        public static void Publish(Guid publicationId){
            EventsHub.Publish(new PlayerResume(publicationId));
        }
    }

    public class PlayerViewOnAppearing
    {
        PlayerViewOnAppearing() { }
        public static void Publish(){
            EventsHub.Publish(Instance);
        }

        /// <summary>
        /// Shared by every publish of this event.
        /// </summary>
        static PlayerViewOnAppearing Instance = new ();
    }

    public class SwitchToViewerRequest
    {
        private SwitchToViewerRequest(Guid ebookId)
        {
            EbookId = ebookId;
        }

        public Guid EbookId { get; }

        /// <summary>
        /// Same publish pattern in expression form; each call allocates a new event carrying the
        /// id.
        /// </summary>
        public static void Publish(Guid ebookId) =>
            EventsHub.Publish(new SwitchToViewerRequest(ebookId));
    }

    public class OpenEbookFromAudioInViewer
    {
        private OpenEbookFromAudioInViewer(Guid audiobookId)
        {
            AudiobookId = audiobookId;
        }

        public Guid AudiobookId { get; }

        public static void Publish(Guid audiobookId) =>
            EventsHub.Publish(new OpenEbookFromAudioInViewer(audiobookId));
    }
}
