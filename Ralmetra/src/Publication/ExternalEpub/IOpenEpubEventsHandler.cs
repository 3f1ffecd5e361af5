/*
 * Declares a single Init entry point for handling events about opening external Epub files.
 */
namespace Ralmetra.Publication.ExternalEpub
{
    public interface IOpenEpubEventsHandler
    {
        void Init();
    }
}
