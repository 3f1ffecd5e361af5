/*
 * Support for undoing removals. ReversibleActionKind names five actions, and the handler has one
 * Show...Snack method for each of them, every one taking an id and a delay. Cancel calls exist for
 * file removal and audio file removal, and only CancelRemoveAudioFile returns a bool.
 */
namespace Ralmetra.Handlers
{
    public enum ReversibleActionKind
    {
        RemoveFromCollection,
        MoveToTrash,
        RemoveFiles,
        RemoveCollection,
        RemoveAudioFile,
    }

    public interface IRevertActionHandler
    {
        void CancelRemoveFiles(Guid publicationId);

        void ShowRemoveFromCollectionSnack(Guid collectionId, Guid publicationId, TimeSpan delay);

        void ShowRemoveFilesSnack(Guid publicationId, TimeSpan delay);

        void ShowMoveToTrashSnack(Guid publicationId, TimeSpan delay);

        void ShowRemoveCollectionSnack(Guid collectionId, TimeSpan delay);

        void ShowRemoveAudioFileSnack(Guid audioChapterId, TimeSpan delay);

        public bool CancelRemoveAudioFile(Guid audioChapterId);
    }
}
