/*
 * Links an ebook and an audio document by id and manages that link; TryConnectEbookAndAudioContent
 * reports through its bool, and forceNotification and makeAudioDefault both default to false.
 */
namespace Ralmetra.Mobile.AudioPlayer.Synchrobooks
{
    public interface ISynchrobooksService
    {
        bool TryConnectEbookAndAudioContent(long ebookDocumentId, long audioDocumentId, bool forceNotification = false);
        bool ShouldShowSynchrobookCreatedMessage(long ebookDocumentId, long audioDocumentId);
        void UpdateToLatestPositionAndPresentationMode(long ebookId, bool makeAudioDefault = false);
        void UpdateSynchrobookConnection(long ebookDocumentId, long audioDocumentId);
        void ListenToSynchrobooksMerged();
    }
}
