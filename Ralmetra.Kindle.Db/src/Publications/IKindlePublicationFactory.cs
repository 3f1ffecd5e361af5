/*
 * Builds the publication records the database stores: a content entry for one device file with its
 * position, and a storable publication made from a listed document and a directory name. It also
 * refreshes an existing publication's version from a newer listing.
 */
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Db.Publications.Model;

namespace Ralmetra.Kindle.Db.Publications
{
    public interface IKindlePublicationFactory
    {
        IKindlePublicationContent CreatePublicationContent(IKindlePublication ebook,
            KindleDeviceSerialNumber kindleDeviceSerialNumber, FileMetadata fileMetadata, short order);

        KindlePublicationToStore CreatePublicationToStore(AbstractListItem document, string directoryName);

        void UpdateVersion(IKindlePublication publication, AbstractListItem document);
    }
}
