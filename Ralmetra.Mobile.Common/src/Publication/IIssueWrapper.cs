/*
 * Moves a version to trash; removal from shelves defaults to true.
 */
namespace Ralmetra.Mobile.Common.Publication
{
    public interface IIssueWrapper
    {
        void MoveToTrash(IVersionInfo versionInfo, bool deletePaper, bool removeFromShelves = true);
    }
}
