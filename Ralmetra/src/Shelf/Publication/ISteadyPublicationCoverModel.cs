using System;

namespace Ralmetra.Shelf.Publication
{
    /// <summary>
    /// A cover shown outside the shelf list (a title's own screen or dialog): no download state of
    /// its own, only the image, refreshed when its file arrives. Dispose it with its screen.
    /// </summary>
    public interface ISteadyPublicationCoverModel : IPublicationCoverModel, IDisposable
    {
    }
}
