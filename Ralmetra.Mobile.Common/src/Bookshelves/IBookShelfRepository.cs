/*
 * Declares access to bookshelves as IBookShelfWrapper objects: a dedicated Trash shelf, creation,
 * lookup by id, and listings of custom shelves, all items, or the shelves for one version.
 * Membership is also available as a plain id list per collection and as two dictionaries that map
 * an id to a list of ids.
 */
using System.Collections.Generic;
using Ralmetra.Core.Epub;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.Common.Bookshelves
{
    public interface IBookShelfRepository
    {
        IBookShelfWrapper Trash
        {
            get;
        }

        IBookShelfWrapper Create();

        IBookShelfWrapper GetById(long id);

        IEnumerable<IBookShelfWrapper> GetAllCustom();

        IEnumerable<IBookShelfWrapper> GetAllItems();

        IEnumerable<IBookShelfWrapper> GetAllShelves(IVersionInfo versionInfo);

        IEnumerable<long> GetDocumentsInCollection(long collectionId);

        IDictionary<long, IEnumerable<long>> GetDocumentsByCollections();

        IDictionary<long, IEnumerable<long>> GetCollectionsByDocuments();
    }
}
