/*
 * A book result tied to a local publication model.
 */
using Ralmetra.Shelf.Publication;

namespace Ralmetra.Search.Items
{
    public interface ISearchResultLocalBookItem : ISearchResultBookItem
    {
        IPublicationModel PublicationModel { get; }
    }
}
