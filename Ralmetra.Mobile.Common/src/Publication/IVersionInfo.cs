/*
 * Declares one version of a publication and the repository that finds, saves and deletes such
 * versions. A version may be an ebook, an audiobook or a synchrobook, and it links to its
 * counterpart both by nullable id and by object. Reading state such as positions, progress, last
 * access and rating flags is settable on the object, and the repository's Save is available for
 * persisting it.
 */
using Ralmetra.Core.Audio;
using Ralmetra.Core.Epub;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.IoC;
using System;
using System.Collections.Generic;

namespace Ralmetra.Mobile.Common.Publication
{
    public interface IVersionInfo
    {
        bool IsSynchronizedAudio
        {
            get;
        }

        string AudioVoiceName
        {
            get;
        }

        TimeSpan AudioDuration
        {
            get;
        }

        bool IsArtificialVoice
        {
            get;
        }

        long? LinkedEbookVersionId
        {
            get;
        }

        IVersionInfo LinkedEbook
        {
            get;
        }

        long? LinkedAudiobookVersionId
        {
            get;
        }

        IVersionInfo LinkedAudiobook
        {
            get;
        }

        bool HasAudioSynchronized
        {
            get;
        }

        string DocumentName
        {
            get;
        }

        string DocumentAuthor
        {
            get;
        }

        long DocumentSize
        {
            get;
        }

        long DocumentId
        {
            get;
        }

        object DrmKey
        {
            get;
        }

        long Id
        {
            get;
        }

        long Version
        {
            get;
        }

        /// <summary>
        /// Non-nullable, unlike FirstDownloadDate and the other dates here, so every version
        /// carries one.
        /// </summary>
        DateTime DownloadDate
        {
            get;
        }

        DateTime PublishDate
        {
            get;
        }

        string FileName
        {
            get;
        }

        /// <summary>
        /// Nullable, as are LastLocalPosition and OpenPosition, so a version can lack any recorded
        /// position.
        /// </summary>
        long? LastAccessPosition
        {
            get;
            set;
        }

        DateTime? LastMetaSync
        {
            get;
        }

        DateTime? LastRatingSync
        {
            get;
        }

        PresentationMode? PresentationMode
        {
            get;
            set;
        }

        DateTime? LastAccess
        {
            get;
            set;
        }

        string IconUrl
        {
            get;
        }

        object VersionInfo
        {
            get;
        }

        /// <summary>
        /// Opens the stored audio mapping as OptimizedAudioMeta; AudioMappingIsStored reports
        /// whether one is present and RemoveAudioMapping removes it.
        /// </summary>
        OptimizedAudioMeta OpenAudioMapping();

        bool AudioMappingIsStored
        {
            get;
        }

        int AccessCount
        {
            get;
        }

        bool IsEpub
        {
            get;
        }

        bool IsAudio
        {
            get;
        }

        bool IsUnlimited
        {
            get;
        }

        DateTime? LastPositionModified
        {
            get;
        }

        DateTime? FirstDownloadDate
        {
            get;
        }

        void UpdateLinkedEbook(IVersionInfo ebook);

        void UpdateLinkedAudiobook(IVersionInfo audiobook);

        long? LastLocalPosition
        {
            get;
            set;
        }

        bool IsSynchrobook
        {
            get;
        }

        long? OpenPosition
        {
            get;
        }

        int Progress
        {
            get;
            set;
        }

        /// <summary>
        /// A method rather than a property; BookBookshelfItem.IsDownloaded calls it on every read.
        /// </summary>
        bool HasDownloadedContent();

        bool IsSample
        {
            get;
        }

        bool SyncedAudioIsArtificial
        {
            get;
        }

        bool IsDocumentLocalOnly
        {
            get;
        }

        bool IsTrashed
        {
            get;
        }

        /// <summary>
        /// Each returned content part carries its own downloaded size and Save call.
        /// </summary>
        IEnumerable<IContentInfoWrapper> GetContent();

        bool IsPaperDocumentCategory
        {
            get;
        }

        bool CanBeOpened
        {
            get;
        }

        bool IsManual
        {
            get;
        }

        string CoverUrl
        {
            get;
        }

        void RemoveAudioMapping();

        /// <summary>
        /// Read as int?, but written through SetUserRating with a plain int.
        /// </summary>
        int? UserRating
        {
            get;
        }

        DateTime? EndDate
        {
            get;
        }

        bool RatingDialogShown
        {
            get;
            set;
        }

        void SetUserRating(int userRating);

        /// <summary>
        /// MarkAsRead and MarkAsUnread return a bool result, unlike SetUserRating.
        /// </summary>
        bool MarkAsRead();

        bool MarkAsUnread();

        bool CanBeMarkAsRead
        {
            get;
        }

        bool CanUserRatingDialogBeShown
        {
            get;
        }

        DateTime? LastModificationDate
        {
            get;
            set;
        }

        DateTime OrderDate
        {
            get;
        }

        void UpdateLastMetaSync();
    }

    /// <summary>
    /// Looks versions up by version id, by document id, or by document id plus version number;
    /// BookBookshelfItem treats a null GetById result as not downloaded and not a sample.
    /// </summary>
    public interface IVersionInfoRepository
    {
        IVersionInfo GetById(long id);

        IVersionInfo GetByDocumentId(long docId);

        IVersionInfo GetVersionInfo(long docId, long version);

        /// <summary>
        /// Two overloads find the audio version for an ebook, one by object and one by version id.
        /// </summary>
        IVersionInfo GetAudioVersionInfoForEbook(IVersionInfo epub);

        IVersionInfo GetAudioVersionInfoForEbook(long epubVersionId);

        IEnumerable<IVersionInfo> GetAllAudioDocuments();

        IEnumerable<IVersionInfo> GetAllTrashedBookItems();

        IEnumerable<IVersionInfo> GetAllBookItems();

        /// <summary>
        /// Delete returns a bool, while Save returns nothing.
        /// </summary>
        bool Delete(IVersionInfo versionInfo);

        void Save(IVersionInfo versionInfo);

        IVersionInfo GetLectorVersionInfoForEbook(IVersionInfo epub);

        IEnumerable<IVersionInfo> GetAllTrashedAudiobooks();

        IEnumerable<IVersionInfo> GetAllFragments();

        IEnumerable<IVersionInfo> GetByIds(List<long> ids);
    }
}
