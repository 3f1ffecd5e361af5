using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using Optional;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.Publications;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.Domain.Publications
{
    /// <summary>
    /// Keeps a publication's files and its content records in step: a record is marked deleted
    /// only after its file is gone, and the server's content metadata adds or removes records.
    /// </summary>
    public class PublicationContentService : IPublicationContentService
    {
        private static readonly Lazy<PublicationContentService> LazyInstance =
            new(() => new PublicationContentService(IoCContainer.Instance));

        public static PublicationContentService Instance => LazyInstance.Value;

        private readonly IPublicationFileService _fileService;

        public PublicationContentService(IContainer container)
        {
            if (container is null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            _fileService = container.Resolve<IPublicationFileService>();
        }

        public IEnumerable<Option<Guid, Exception>> DeletePublicationContent(IPublication publication)
        {
            if (publication is null)
            {
                throw new ArgumentNullException(nameof(publication));
            }

            // An audiobook's files are its chapters.
            var chapters = publication.IsAudio ? ((IAudiobook)publication).Chapters.ToList() : new List<IAudioChapter>();
            var results = publication.ContentList.ToList()
                .Select(content => DeleteContent(content).Map(_ => content.LocalId))
                .Concat(chapters.Select(chapter => DeleteAudioContent(chapter).Map(_ => chapter.LocalId)))
                .ToList();

            // The publication counts as not downloaded only when every file went.
            if (results.All(x => x.HasValue))
            {
                publication.MarkAsNotDownloaded();
            }

            return results;
        }

        public void StoreContentInfo(IEbook ebook, DocMetadata meta)
        {
            if (ebook is null)
            {
                throw new ArgumentNullException(nameof(ebook));
            }

            if (meta is null)
            {
                throw new ArgumentNullException(nameof(meta));
            }

            this.LogDebug($"{nameof(StoreContentInfo)} {nameof(ebook.RemoteId)}={ebook.RemoteId}");

            // Order is the item's position in the metadata list.
            short order = 0;
            foreach (var item in meta.Items)
            {
                if (!(item is UrlContentRef contentRef))
                {
                    throw new InvalidOperationException("Item is not of type UrlContentRef");
                }

                if (contentRef.FileMeta is null)
                {
                    throw new InvalidOperationException("UrlContentRef does not contain FileMetadata");
                }

                UpdateContent(ebook, contentRef.FileMeta, order);
                order++;
            }
        }

        private void UpdateContent(IEbook ebook, FileMetadata fileMeta, short order)
        {
            var stored = ebook.ContentList.FirstOrDefault(x => x.FileName == fileMeta.Name);
            if (fileMeta.Delete)
            {
                // The record goes only after its file was deleted; a failure is logged and the
                // record kept.
                if (stored != null)
                {
                    DeleteContent(stored).Match(
                        _ => ebook.DeleteContent(stored),
                        e => this.LogDebug($"{nameof(UpdateContent)} delete failed: {e}"));
                }

                return;
            }

            if (stored == null)
            {
                ebook.StoreContent(fileMeta, order);
            }
        }

        public Option<Unit, Exception> DeleteContent(IPublicationContent content)
        {
            if (content is null)
            {
                throw new ArgumentNullException(nameof(content));
            }

            var result = _fileService.DeleteContentFile(content);
            result.MatchSome(_ => content.MarkAsDeleted());
            return result;
        }

        /// <summary>
        /// Removes the publication's whole directory; its records are left to the caller.
        /// </summary>
        public Option<Unit, Exception> Delete(IPublication publication)
        {
            if (publication is null)
            {
                throw new ArgumentNullException(nameof(publication));
            }

            try
            {
                _fileService.DeleteDirectory(publication);
                return Option.Some<Unit, Exception>(Unit.Default);
            }
            catch (Exception e)
            {
                this.LogDebug($"{nameof(Delete)} {publication.RemoteId} failed: {e}");
                return Option.None<Unit, Exception>(e);
            }
        }

        public Option<Unit, Exception> DeleteAudioContent(IAudioChapter audioChapter)
        {
            if (audioChapter is null)
            {
                throw new ArgumentNullException(nameof(audioChapter));
            }

            var result = _fileService.DeleteAudioFile(audioChapter);
            result.MatchSome(_ => audioChapter.MarkAsDeleted());
            return result;
        }
    }
}
