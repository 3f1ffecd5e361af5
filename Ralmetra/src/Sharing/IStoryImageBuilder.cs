/*
 * Builds a story image for a share request and yields an optional string through an observable.
 */
using Optional;

namespace Ralmetra.Sharing
{
    public interface IStoryImageBuilder
    {
        IObservable<Option<string>> GetStoryImage(ShareRequest model);
    }
}
