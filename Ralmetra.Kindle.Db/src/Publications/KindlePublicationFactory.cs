using System;
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Db.Publications.Model;

namespace Ralmetra.Kindle.Db.Publications
{
    /// <summary>
    /// Makes Kindle shelf records from the server's document list: a new publication (in the directory
    /// made for it, New on the Kindle), its content file, and the changes of a newer version. Runs inside the caller's write.
    /// </summary>
    public class KindlePublicationFactory : IKindlePublicationFactory
    {
        public IKindlePublicationContent CreatePublicationContent(IKindlePublication ebook,
            KindleDeviceSerialNumber kindleDeviceSerialNumber, FileMetadata fileMetadata, short order)
        {
            if (ebook == null) throw new ArgumentNullException(nameof(ebook));
            if (kindleDeviceSerialNumber == null) throw new ArgumentNullException(nameof(kindleDeviceSerialNumber));
            if (fileMetadata == null) throw new ArgumentNullException(nameof(fileMetadata));

            return KindlePublicationContent.Describing(fileMetadata, order);
        }

        public KindlePublicationToStore CreatePublicationToStore(AbstractListItem document, string directoryName)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            if (directoryName == null) throw new ArgumentNullException(nameof(directoryName));

            var publication = new KindlePublication
            {
                RemoteId = document.Id,
                Version = document.Version,
                Title = document.Name,
                Author = document.Publisher,
                FileName = directoryName,
                WordsCount = document.WordsCount,
                FirstDownloadDate = DateTimeOffset.Now,
                IsUnlimited = document.IsUnlimited,
                // Not sent to the Kindle yet: the shelf's New filter and marker.
                DeviceStatusValue = (int)KindleDevicePublicationStatus.New
            };
            ApplyUnlimitedInfo(publication, document);
            if (document is UnlimitedDocumentListItem { IsInTrash: true })
            {
                publication.IsTrashed = true;
            }

            return new KindlePublicationToStore(publication);
        }

        public void UpdateVersion(IKindlePublication publication, AbstractListItem document)
        {
            if (publication == null) throw new ArgumentNullException(nameof(publication));
            if (document == null) throw new ArgumentNullException(nameof(document));

            var stored = (KindlePublication) publication;
            stored.Version = document.Version;
            stored.Title = document.Name;
            stored.Author = document.Publisher;
            stored.WordsCount = document.WordsCount;
            stored.IsUnlimited = document.IsUnlimited;
            ApplyUnlimitedInfo(stored, document);
        }

        private static void ApplyUnlimitedInfo(KindlePublication publication, AbstractListItem document)
        {
            if (document is not UnlimitedDocumentListItem unlimitedDocument)
            {
                return;
            }

            publication.IsLibraryUnlimitedValue = unlimitedDocument.IsLibraryUnlimited;
            publication.CoverUrlValue = unlimitedDocument.CoverUrl;
        }
    }
}
