/*
 * Builds publication records from a sync list item plus a directory name or from imported EPUB
 * info. It also builds content entries for an ebook file or an imported EPUB, and UpdateVersion
 * applies a newer list item to an existing publication.
 */
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Mobile.Db.Publications.Models;

namespace Ralmetra.Mobile.Db.Publications
{
    public interface IPublicationFactory
    {
        PublicationToStore CreatePublicationToStore(AbstractListItem syncData, string directoryName);
        /// <summary>
        /// order is a short, the same type as IPublicationContent.Order.
        /// </summary>
        IPublicationContent CreatePublicationContent(IEbook ebook, FileMetadata fileMetadata, short order);
        void UpdateVersion(IPublication publication, AbstractListItem updatedData);
        IPublication CreatePublication(ImportEpubInfo info);
        IPublicationContent CreatePublicationContent(ImportEpubInfo info, IPublication publication);
    }
}
