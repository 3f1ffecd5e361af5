/*
 * Classifies catalogue list items by category id and content-type flags, and decides whether only
 * metadata should be downloaded for an item. The linked-content checks succeed only for unlimited
 * document items, and the metadata-only decision reads the lazy-download switches of the supplied
 * platform info. A content type that matches no known flag is logged at debug level through the
 * logger resolved from the IoC container.
 */
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Utils.Client;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.Domain.Extensions
{
    public static class AbstractListItemExtensions
    {
        private const string Tag = "AbstractListItemExtensions";
        private const int PaperCategoryId = 3;

        public static bool IsPaper(this AbstractListItem item) => item.CategoryId == PaperCategoryId;

        /// <summary>
        /// Only the Epub flag counts, so an item flagged only Mobi or Pdf is not an ebook here.
        /// </summary>
        public static bool IsEbook(this AbstractListItem item) => item.ContentType.HasFlag(DocumentContentType.Epub);

        public static bool IsAudio(this AbstractListItem item) => item.ContentType.HasFlag(DocumentContentType.Audio);

        /// <summary>
        /// Returns false for an item that is itself audio, so an audiobook never reports linked
        /// audio; otherwise it is true only for an unlimited document item that has a linked audio
        /// id.
        /// </summary>
        public static bool HasLinkedAudio(this AbstractListItem item)
        {
            if (item.IsAudio())
            {
                return false;
            }

            return item is UnlimitedDocumentListItem documentListItem && documentListItem.LinkedAudioId.HasValue;
        }

        public static bool HasLinkedEbook(this AbstractListItem item)
        {
            if (item.IsEbook())
            {
                return false;
            }

            return item is UnlimitedDocumentListItem documentListItem && documentListItem.LinkedEbookId.HasValue;
        }

        /// <summary>
        /// Flags are tested in a fixed order, Audio, Epub, Mobi, then Pdf, so an item with several
        /// flags uses the first matching switch; for example, Audio plus Epub returns
        /// LazyAudioDownload.
        /// </summary>
        public static bool ShouldDownloadMetaOnly(this AbstractListItem item, IPlatformInfo platformInfo)
        {
            if (item.ContentType.HasFlag(DocumentContentType.Audio))
            {
                return platformInfo.LazyAudioDownload;
            }

            if (item.ContentType.HasFlag(DocumentContentType.Epub))
            {
                return platformInfo.LazyEpubDownload;
            }

            if (item.ContentType.HasFlag(DocumentContentType.Mobi))
            {
                return platformInfo.LazyMobiDownload;
            }

            if (item.ContentType.HasFlag(DocumentContentType.Pdf))
            {
                return platformInfo.LazyPdfDownload;
            }

            // Unknown returns false without logging; any other unmatched value is logged and also
            // returns false.
            if (item.ContentType == DocumentContentType.Unknown)
            {
                return false;
            }

            IoCContainer.Instance.Resolve<ILogService>()
                .Debug(
                    Tag,
                    $"{nameof(ShouldDownloadMetaOnly)} unexpected content type: {item.ContentType} for {item.Name} id={item.Id}, ver={item.Version}"
                );

            return false;
        }
    }
}
