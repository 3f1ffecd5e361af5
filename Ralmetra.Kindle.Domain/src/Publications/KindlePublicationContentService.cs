/*
 * Keeps a publication's stored content records in step with the files on disk and with document
 * metadata. The two public delete methods ask the file service to remove files and return its
 * result. Only on success do they mark the content deleted and the publication not downloaded.
 * StoreContentInfo walks the metadata items in order and requires each to be a UrlContentRef
 * carrying FileMetadata. Each item either stores content with its position or removes the matching
 * content for one device. An item of another shape throws InvalidOperationException and stops the
 * walk, and items applied before it stay applied.
 */
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Kindle.Common.Data;
using Ralmetra.Kindle.Db.Publications;
using Ralmetra.Kindle.Db.Publications.Model;
using Ralmetra.Mobile.IoC;
using Optional;
using Optional.Linq;
using System;
using System.Reactive;

namespace Ralmetra.Kindle.Domain.Publications
{
    public class KindlePublicationContentService : IKindlePublicationContentService
    {
        public KindlePublicationContentService(IContainer container)
        {
            if (container is null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _kindlePublicationFileService = container.Resolve<IKindlePublicationFileService>();
        }

        public Option<Unit, Exception> DeletePublicationContentForAllDevices(IKindlePublication publication)
        {
            if (publication is null)
            {
                throw new ArgumentNullException(nameof(publication));
            }

            var result = _kindlePublicationFileService.DeleteContentFilesForAllDevices(publication);
            // MatchSome runs only on success; on failure the publication is left unchanged and the
            // exception is only passed back in the result.
            result.MatchSome(_ =>
            {
                var content = publication.Content;
                content.MatchSome(content =>
                {
                    content.MarkAsDeleted();
                });

                publication.MarkAsNotDownloaded();
            });

            return result;
        }

        public Option<Unit, Exception> DeletePublicationContentForDevice(IKindlePublication publication, KindleDeviceSerialNumber kindleDeviceSerialNumber)
        {
            if (publication is null)
            {
                throw new ArgumentNullException(nameof(publication));
            }

            if (kindleDeviceSerialNumber is null)
            {
                throw new ArgumentNullException(nameof(kindleDeviceSerialNumber));
            }

            var result = _kindlePublicationFileService.DeleteContentFileForDevice(publication, kindleDeviceSerialNumber);
            // Although only one device's file is deleted, the whole publication is marked not
            // downloaded on success.
            result.MatchSome(_ =>
            {
                var content = publication.Content;
                content.MatchSome(content =>
                {
                    content.MarkAsDeleted();
                });

                publication.MarkAsNotDownloaded();
            });

            return result;
        }

        public void StoreContentInfo(IKindlePublication publication, KindleDeviceSerialNumber kindleDeviceSerialNumber, DocMetadata metadata)
        {
            if (publication is null)
            {
                throw new ArgumentNullException(nameof(publication));
            }

            if (kindleDeviceSerialNumber is null)
            {
                throw new ArgumentNullException(nameof(kindleDeviceSerialNumber));
            }

            if (metadata is null)
            {
                throw new ArgumentNullException(nameof(metadata));
            }

            this.LogDebug($"{nameof(StoreContentInfo)} {nameof(publication.RemoteId)}={publication.RemoteId}");

            // The counter advances for every item, including deleted or skipped ones, so the third
            // item always gets order 2.
            short fileOrder = 0;
            foreach (AbstractItemData abstractFileRef in metadata.Items)
            {
                if (!(abstractFileRef is UrlContentRef folderFileRef))
                {
                    throw new InvalidOperationException("Item is not of type UrlContentRef");
                }

                // Copied to a local so the lambda captures this item's value rather than the loop
                // variable.
                var fileOrderToStore = fileOrder;
                folderFileRef.FileMeta
                    .SomeNotNull()
                    .Match(fileMeta =>
                    {
                        UpdateFileMetadata(publication, kindleDeviceSerialNumber, fileMeta, fileOrderToStore);
                    },
                    () =>
                    {
                        throw new InvalidOperationException("UrlContentRef does not contain FileMetadata");
                    });

                fileOrder++;
            }
        }

        /// <summary>
        /// Four cases. A delete flag with no existing content does nothing. A delete flag with
        /// content removes the matching file for the device. No delete flag with existing content
        /// does nothing. No delete flag and no content stores the file with its order.
        /// </summary>
        private void UpdateFileMetadata(IKindlePublication publication, KindleDeviceSerialNumber kindleDeviceSerialNumber, FileMetadata fileMetadata, short order)
        {
            var alreadyContainsContent = publication.HasContent;
            if (fileMetadata.Delete)
            {
                if (!alreadyContainsContent)
                {
                    return;
                }

                DeleteContentForDevice(fileMetadata, publication, kindleDeviceSerialNumber);

                return;
            }

            if (alreadyContainsContent)
            {
                return;
            }


            publication.StoreContent(fileMetadata, kindleDeviceSerialNumber, order);
        }

        private void DeleteContentForDevice(FileMetadata fileMetadata, IKindlePublication publication, KindleDeviceSerialNumber kindleDeviceSerialNumber)
        {
            // Only content whose remote file name equals the metadata name is handled; with no
            // match nothing happens and nothing is logged.
            publication.Content
                .Where(x => x.RemoteFileName == fileMetadata.Name)
                .MatchSome(content =>
                {
                    var result = DeleteContentForDevice(content, kindleDeviceSerialNumber);
                    // The content record is removed from the publication only after the file
                    // deletion succeeded; on failure the error is logged and the record stays.
                    result.Match(_ =>
                    {
                        publication.DeleteContent(content);
                    },
                    e =>
                    {
                        this.LogDebug($"{nameof(DeleteContentForDevice)} exception: {e}");
                    });
                });
        }

        private Option<Unit, Exception> DeleteContentForDevice(IKindlePublicationContent content, KindleDeviceSerialNumber kindleDeviceSerialNumber)
        {
            // The file is deleted by the content's owning publication and the device, not by the
            // content's file name, and the content is marked deleted only on success.
            var result = _kindlePublicationFileService.DeleteContentFileForDevice(content.Publication, kindleDeviceSerialNumber);
            result.MatchSome(_ =>
            {
                content.MarkAsDeleted();
            });

            return result;
        }

        private readonly IKindlePublicationFileService _kindlePublicationFileService;
    }
}
