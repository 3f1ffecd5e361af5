/*
 * Builds database publication and content records from server list items, file metadata or
 * imported EPUB details, and refreshes an existing publication when a newer server version is
 * accepted. CreatePublicationToStore first copies the fields every list item has. For an
 * UnlimitedDocumentListItem it then adds the unlimited, audio and trash fields and captures the
 * linked ebook and audiobook ids. A DRM item also gets its key, and the result is wrapped in a
 * PublicationToStore. The single factory comes from a Lazy that resolves IPublicationFileService
 * from the IoC container; that service is used only to measure downloaded bytes when content
 * records are built. Imported EPUBs become local-only publications with a random directory name
 * and content already marked downloaded.
 */
using System;
using System.IO;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Publications.Models;
using Optional;
using Optional.Collections;
using Optional.Unsafe;

namespace Ralmetra.Mobile.Db.Publications
{
    public class PublicationFactory : IPublicationFactory
    {
        /// <summary>
        /// Built on the first read of Instance, so IPublicationFileService must be registered in
        /// the IoC container before then; Lazy's default mode runs this delegate once even when
        /// several threads read Instance at the same time.
        /// </summary>
        private static readonly Lazy<IPublicationFactory> Lazy = new Lazy<IPublicationFactory>(() =>
            new PublicationFactory(IoC.IoCContainer.Instance.Resolve<IPublicationFileService>()));

        public static IPublicationFactory Instance => Lazy.Value;

        private readonly IPublicationFileService _fileService;

        private PublicationFactory(IPublicationFileService fileService)
        {
            _fileService = fileService;
        }

        /// <summary>
        /// Both arguments are required. directoryName is stored as the publication's FileName,
        /// which the file service uses as the name of the publication's own directory under the
        /// document folder.
        /// </summary>
        public PublicationToStore CreatePublicationToStore(AbstractListItem syncData, string directoryName)
        {   
            if (syncData == null)
            {
                throw new ArgumentNullException(nameof(syncData));
            }

            if (directoryName == null)
            {
                throw new ArgumentNullException(nameof(directoryName));
            }

            this.LogDebug($"{nameof(CreatePublicationToStore)} started " +
                          $"{nameof(syncData)} .{nameof(syncData.Id)}={syncData.Id} .{nameof(syncData.Name)}={syncData.Name} " +
                          $"directoryName={directoryName}");

            // These stay None for plain list items; only an unlimited document supplies linked
            // ebook and audiobook ids.
            Option<long> ebookId = Option.None<long>();
            Option<long> audiobookId = Option.None<long>();

            var publication = CreatePublication(syncData, directoryName);

            // The unlimited and trash fields are set on top of the common fields from
            // CreatePublication, so this step must run after it.
            if (syncData is UnlimitedDocumentListItem document)
            {
                UpdateUnlimitedInfo(publication, document);
                UpdateTrashStatus(publication, document);
                ebookId = document.LinkedEbookId.ToOption();
                audiobookId = document.LinkedAudioId.ToOption();
            }
            
            // Only DRM items get a key; for every other item KeyValue keeps its default.
            if (syncData.IsDrm) 
            {
                publication.KeyValue = CreatePublicationKey(syncData);
            }

            this.LogDebug($"{nameof(CreatePublicationToStore)} finished");
            return new PublicationToStore(publication, syncData, ebookId, audiobookId);
        }

        /// <summary>
        /// Version and AvailableVersion both start at the server version. DownloadDate and
        /// FirstDownloadDate each read the clock on their own, so they can differ slightly. Every
        /// publication built here is marked as not a sample.
        /// </summary>
        private static Publication CreatePublication(AbstractListItem syncData, string directoryName)
        {            
            return new Publication
            {
                RemoteId = syncData.Id,
                Title = syncData.Name,
                Author = syncData.Publisher,
                Version = syncData.Version,
                AvailableVersion = syncData.Version,
                DocumentSize = syncData.Size,
                DownloadDate = DateTimeOffset.Now,
                FirstDownloadDate = DateTimeOffset.Now,
                PublishDate = syncData.PublishDate,
                FileName = directoryName,
                DescriptionValue = syncData.Description,
                IssueNameValue = syncData.IssueName,
                IsSample = false,
                ContentTypeValue = (int)syncData.ContentType,
                TotalRalmetraPages = syncData.RalmetraPageCount
            };
        }

        /// <summary>
        /// Only an explicit true flag marks the publication trashed and stamps the current time.
        /// False or an absent value leaves both fields as they were, so this method never clears a
        /// trashed state.
        /// </summary>
        private static void UpdateTrashStatus(Publication publication, UnlimitedDocumentListItem unlimitedDoc)
        {
            if(!unlimitedDoc.IsInTrash.ToOption().ValueOr(false))
            {
                return;
            }

            publication.IsTrashed = true;
            publication.TrashedDateVale = DateTimeOffset.Now;
        }

        private static PublicationKey CreatePublicationKey(AbstractListItem syncData)
        {
            return new PublicationKey
            {
                EncryptionInitVector = syncData.DrmIv,
                EncryptionKey = syncData.DrmKey
            };
        }

        /// <summary>
        /// Shared by CreatePublicationToStore and UpdateVersion. Durations are stored as whole
        /// milliseconds and the cast truncates, so a TimeSpan of 1.9 ms is stored as 1.
        /// </summary>
        private static void UpdateUnlimitedInfo(Publication publication, UnlimitedDocumentListItem document)
        {
            publication.IsUnlimited = document.IsUnlimited;
            publication.IsLibraryUnlimitedValue = document.IsLibraryUnlimited;
            publication.CoverUrlValue = document.CoverUrl;
            publication.PlaybackCoverUrlValue = document.PlayerCoverUrl;
            publication.HasLinkedAudio = document.HasSyncedAudio;
            publication.AudioVoiceName = document.AudioVoiceName;
            publication.AudioDurationValue = (long)document.AudioDuration.TotalMilliseconds;
            publication.IsTts = document.IsArtificialAudio;

            publication.SyncedAudioIsTts = document.SyncedAudioIsArtificial;
            publication.SyncedAudioDurationValue = (long)document.SyncedAudioDuration.TotalMilliseconds;
            publication.SyncedAudioVoiceName = document.SyncedAudioVoiceName;
        }

        /// <summary>
        /// The ebook must be a Publication instance, or the cast throws InvalidCastException.
        /// IsDownloaded is worked out from how many bytes of the named file already sit in the
        /// publication's directory.
        /// </summary>
        public IPublicationContent CreatePublicationContent(IEbook ebook, FileMetadata fileMetadata, short order)
        {
            var content = new PublicationContent
            {
                Order = order,
                PublicationValue = (Publication)ebook,
                FileName = fileMetadata.Name,
                Size = fileMetadata.FileLength,
                HashValue = fileMetadata.FileHash
            };

            // For a zero-length file IsDownloaded keeps its default. Otherwise the on-disk byte
            // count is divided by Length, scaled to a percentage and floored. For example, 500 of
            // 1000 bytes gives 50, which is not downloaded, and 1000 gives 100, which is
            // downloaded. A count above Length is clamped to 100.
            if (fileMetadata.FileLength > 0)
            {
                var downloadedPercent = (int) Math.Floor(_fileService.GetDownloadedBytes(ebook, fileMetadata.Name) / (float)fileMetadata.Length * 100);
                content.IsDownloaded = Math.Min(100, downloadedPercent) == 100;
            }
            
            // ContentTypeValue is set only when the metadata carries a file type.
            fileMetadata.FileType.ToOption().MatchSome(contentType =>
            {
                content.ContentTypeValue = (int)contentType;
            });

            return content;
        }

        /// <summary>
        /// Takes in a newer server version in place: Version gets the new value and
        /// AvailableVersion is reset to 0. Title, author, file name, FirstDownloadDate and trash
        /// status are left untouched. Unlimited fields are applied again only for unlimited
        /// documents. publication must be a Publication, or the cast throws.
        /// </summary>
        public void UpdateVersion(IPublication publication, AbstractListItem updatedData)
        {
            var pub = (Publication)publication;
            
            pub.DescriptionValue = updatedData.Description;
            pub.DocumentSize = updatedData.Size;
            pub.DownloadDate = DateTimeOffset.Now;
            pub.Version = updatedData.Version;
            pub.AvailableVersion = 0;
            pub.ContentTypeValue = (int)updatedData.ContentType;
            pub.IssueNameValue = updatedData.IssueName;
            pub.PublishDate = updatedData.PublishDate;

            if(updatedData is UnlimitedDocumentListItem document)
            {
                UpdateUnlimitedInfo(pub, document);
            }
        }

        /// <summary>
        /// Builds a local-only ebook for an imported EPUB. A fresh GUID as FileName gives each
        /// import its own directory name, and DownloadProgress 100 records the file as complete.
        /// All three dates share one clock reading, so the publish date is the import time.
        /// </summary>
        public IPublication CreatePublication(ImportEpubInfo info)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            var date = DateTimeOffset.Now;

            return new Publication()
            {
                Title = info.Title,
                Author = info.Author,
                ContentTypeValue = (int)ContentType.Ebook,
                IsLocalOnly = true,
                DocumentSize = info.FileLength,
                DownloadDate = date,
                FirstDownloadDate = date,
                PublishDate = date,
                Version = 1,
                DownloadProgress = 100,
                FileName = Guid.NewGuid().ToString(),
            };
        }

        /// <summary>
        /// FileName keeps only the file-name part of LocalFilePath, so "/tmp/in/book.epub" becomes
        /// "book.epub", and IsDownloaded is set without checking the disk. Order keeps its default.
        /// </summary>
        public IPublicationContent CreatePublicationContent(ImportEpubInfo info, IPublication publication)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            if (publication == null)
            {
                throw new ArgumentNullException(nameof(publication));
            }

            return new PublicationContent()
            {
                PublicationValue = (Publication)publication,
                ContentTypeValue = (int)(ContentType.Ebook),
                FileName = Path.GetFileName(info.LocalFilePath),
                HashValue = info.FileMd5Hash,
                IsDownloaded = true,
                Size = (int)info.FileLength
            };
        }
    }
}
