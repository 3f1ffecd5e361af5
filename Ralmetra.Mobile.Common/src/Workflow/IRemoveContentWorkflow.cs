/*
 * Declares e-book and audiobook removal by version info; only audiobook removal returns a Task,
 * and removeFromShelves defaults to true.
 */
namespace Ralmetra.Mobile.Common.Workflow
{
    using System.Threading.Tasks;
    using Ralmetra.Mobile.Common.Publication;

    public interface IRemoveContentWorkflow
    {
        bool RemoveEbook(IVersionInfo documentVersionInfo, bool moveToTrash, bool removeFromShelves = true);

        Task<bool> RemoveAudiobook(IVersionInfo documentVersionInfo, bool moveToTrash, bool removeFromShelves = true);
    }
}
