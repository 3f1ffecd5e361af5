/*
 * Declares the callbacks that report an item's movement through the download queue.
 */
namespace Ralmetra.Shelf.Publication
{
    public interface IDownloadableModelActions
    {
        void OnAddedToDownloadQueue();
        void OnRemovedFromDownloadQueue();
        void OnDownloadFinished();
    }
}
