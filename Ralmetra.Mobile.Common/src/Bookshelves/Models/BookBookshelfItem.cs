/*
 * Row model for one book on a bookshelf. Most fields are plain settable values filled in by
 * whoever builds the item. IsDownloaded, IsSample, DownloadDate and LastAccess are recomputed on
 * every read by looking up the item's Id in the version repository. The Can* properties combine
 * these flags into display rules, and equality adds the Id to the base comparison of selection
 * state and item type.
 */
using System;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.IoC;

namespace Ralmetra.Mobile.Common.Bookshelves.Models
{
    public class BookBookshelfItem : BookshelfItem
    {
        public long Id
        {
            get;
            set;
        }

        public long DocId
        {
            get;
            set;
        }

        public string CoverUrl
        {
            get;
            set;
        }

        public string RemoteCoverUrl
        {
            get;
            set;
        }

        public string Title
        {
            get;
            set;
        }

        public string Author
        {
            get;
            set;
        }

        public bool? AdultsOnly
        {
            get;
            set;
        }

        public bool IsLocal
        {
            get;
            set;
        }

        public bool IsManual
        {
            get;
            set;
        }

        public bool HasDownloadedContent
        {
            get;
            set;
        }

        public bool CanBeRestored
        {
            get;
            set;
        }

        public bool DownloadInProgress
        {
            get;
            set;
        }

        public int Progress
        {
            get;
            set;
        }

        public int ReadingProgress
        {
            get;
            set;
        }

        public bool HasUserRating
        {
            get;
            set;
        }

        public bool MarkedAsRead
        {
            get;
            set;
        }

        public int UserRating
        {
            get;
            set;
        }

        /// <summary>
        /// Resolved from the IoC container once per instance, when the object is constructed, so
        /// building an item requires a registered IVersionInfoRepository.
        /// </summary>
        private IVersionInfoRepository VersionInfoRepository
        {
            get;
        } = IoCContainer.Instance.Resolve<IVersionInfoRepository>();

        /// <summary>
        /// Live lookup by Id on each read, and a missing version gives false. The result can differ
        /// from the stored HasDownloadedContent field, which holds only what the builder set.
        /// </summary>
        public bool IsDownloaded => VersionInfoRepository.GetById(Id)?.HasDownloadedContent() ?? false;

        public bool IsSample => VersionInfoRepository.GetById(Id)?.IsSample ?? false;

        /// <summary>
        /// Also a live lookup by Id; IVersionInfo.DownloadDate is a plain DateTime, widened here to
        /// DateTime?.
        /// </summary>
        public DateTime? DownloadDate => VersionInfoRepository.GetById(Id).DownloadDate;

        public DateTime? LastAccess => VersionInfoRepository.GetById(Id).LastAccess;

        public bool HasCoverUrl => !string.IsNullOrEmpty(CoverUrl);

        public bool HasRemoteCoverUrl => !string.IsNullOrEmpty(RemoteCoverUrl);

        public bool HasAuthor => !string.IsNullOrEmpty(Author);

        public bool HasTitle => !string.IsNullOrEmpty(Title);

        public bool HasEpubContent
        {
            get;
            set;
        }

        public bool HasAudioContent
        {
            get;
            set;
        }

        public bool AudioContentIsArtificial
        {
            get;
            set;
        }

        public bool IsEbookUnlimited
        {
            get;
            set;
        }

        public bool IsAudiobookUnlimited
        {
            get;
            set;
        }

        /// <summary>
        /// True only when both content flags are set; for example, HasEpubContent true with
        /// HasAudioContent false gives false.
        /// </summary>
        public bool IsSynchrobook => HasEpubContent && HasAudioContent;

        public long? AudiobookVersionId
        {
            get;
            set;
        }

        /// <summary>
        /// A book that is already marked read, a sample, a manual item, or one that can be restored
        /// cannot be marked read. Because IsSample is a live lookup, each read of this property
        /// queries the repository.
        /// </summary>
        public bool CanBeMarkAsRead => 
            !MarkedAsRead && !IsSample && !IsManual && !CanBeRestored;

        /// <summary>
        /// Same exclusions as CanBeMarkAsRead except MarkedAsRead, plus local books: with IsLocal
        /// true the rating dialog is never offered.
        /// </summary>
        public bool CanUserRatingDialogBeShown => !IsSample && !IsLocal && 
            !IsManual && !CanBeRestored;

        public bool CanProgressBeShown => !IsSample  && !IsManual;

        public override BookshelfItemType ItemType
        {
            get
            {
                return BookshelfItemType.Book;
            }
        }

        /// <summary>
        /// Null or non-book input gives false; otherwise, equal means the same selection, the same
        /// item type and the same Id. DocId and every other field are ignored, so a selected and an
        /// unselected copy of book 5 are not equal.
        /// </summary>
        public override bool Equals(BookshelfItem other)
        {
            var item = other as BookBookshelfItem;

            if (item == null)
            {
                return false;
            }

            return base.Equals(other) && item.Id == Id;
        }

        /// <summary>
        /// Reading IsDownloaded, IsSample, DownloadDate and LastAccess here makes four repository
        /// lookups per call.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[BookBookshelfItem: Id={0}, DocId={1}, CoverUrl={2}, Title={3}, Author={4}, AdultsOnly={5}, IsLocal={6}, HasDownloadedContent={7}, CanBeRestored={8}, DownloadInProgress={9}, Progress={10}, IsDownloaded={11}, IsSample={12}, DownloadDate={13}, LastAccess={14}, HasCoverUrl={15}, HasAuthor={16}, HasTitle={17}, HasEpubContent={18}, HasAudioContent={19}, AudioContentIsArtificial={20}, IsEbookUnlimited={21}, IsAudiobookUnlimited={22}, IsSynchrobook={23}, AudiobookVersionId={24}, ItemType={25}]", Id, DocId, CoverUrl, Title, Author, AdultsOnly, IsLocal, HasDownloadedContent, CanBeRestored, DownloadInProgress, Progress, IsDownloaded, IsSample, DownloadDate, LastAccess, HasCoverUrl, HasAuthor, HasTitle, HasEpubContent, HasAudioContent, AudioContentIsArtificial, IsEbookUnlimited, IsAudiobookUnlimited, IsSynchrobook, AudiobookVersionId, ItemType);
        }
    }
}
