/*
 * Central publication record shared by ebooks and audiobooks. It covers identity (local Guid,
 * remote long id and version), metadata, reading position and statistics, trash state, ratings,
 * download state, licensing and synchrobook links. Most state is read through properties and
 * changed only through the Update..., Mark... and Save... methods. Counters exist in two forms,
 * such as AccessCount and TotalAccessCount, and TimeSpentSeconds and TotalTimeSpentSeconds. The
 * ...Synchronized methods pair with the sync repository's Set...Synchronized calls.
 */
using System;
using System.Collections.Generic;
using Ralmetra.Core.Comm.Packets.Responses;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Publications.Stats;
using Ralmetra.Mobile.Db.TextFragments.Models;
using Optional;
using ContentType = Ralmetra.Mobile.Common.Data.ContentType;
using System.ComponentModel;
using Ralmetra.Mobile.Db.Models;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Mobile.Db.Shelves;

namespace Ralmetra.Mobile.Db.Publications.Models
{
    public interface IPublication : IPersistedItem, INotifyPropertyChanged
    {
        Guid LocalId { get; }

        /// <summary>
        /// A long, while each IPublicationContent.Size is an int.
        /// </summary>
        long DocumentSize { get; }

        long RemoteId { get; }

        /// <summary>
        /// Version is set by UpdateVersion and AvailableVersion by UpdateAvailableVersion, so the
        /// two can differ.
        /// </summary>
        long Version { get; }

        string Title { get; }

        string Author { get; }

        DateTimeOffset DownloadDate { get; }

        DateTimeOffset PublishDate { get; }

        string FileName { get; }

        /// <summary>
        /// Positions are Option&lt;long&gt;, so none means no position is recorded, which is
        /// distinct from position 0.
        /// </summary>
        Option<long> LastAccessPosition { get; }

        Option<DateTimeOffset> LastAccess { get; }

        Option<long> OpenPosition { get; }

        /// <summary>
        /// AccessCount is int while TotalAccessCount is long; UpdateTotals writes the totals and
        /// IncreaseAccessCount raises the count.
        /// </summary>
        int AccessCount { get; }

        Option<string> Description { get; }

        Option<string> IssueName { get; }

        bool IsTrashed { get; }

        /// <summary>
        /// TrashedDate below is a separate Option; setting one does not imply the other in this
        /// contract.
        /// </summary>
        Option<DateTimeOffset> LastTrashedChanged { get; }

        int Progress { get; }

        int TimeSpentSeconds { get; }

        long TotalTimeSpentSeconds { get; }

        long TotalAccessCount { get; }

        Option<DateTimeOffset> StartDate { get; }

        Option<DateTimeOffset> EndDate { get; }

        bool IsSample { get; }

        ContentType ContentType { get; }

        long AvailableVersion { get; }

        bool IsUnlimited { get; }

        Option<bool> IsLibraryUnlimited { get; }

        Option<string> SerializedRegions { get; }

        Option<DateTimeOffset> LastMetaDataSync { get; }

        Option<DateTimeOffset> LastPositionModified { get; }

        DateTimeOffset FirstDownloadDate { get; }

        Option<long> LastLocalPosition { get; }

        Option<string> CoverUrl { get; }

        /// <summary>
        /// Rating is optional, so a publication never rated reads as none rather than 0;
        /// UpdateRating takes a plain int.
        /// </summary>
        Option<int> Rating { get; }

        Option<long> RatingTimeSinceEdit { get; }

        Option<DateTimeOffset> LastRatingSync { get; }

        IEnumerable<ITimeStats> Stats { get; }

        IEnumerable<IPublicationContent> ContentList { get; }

        IEnumerable<IBookmark> Bookmarks { get; }

        IEnumerable<IShelf> Shelves { get; }

        bool IsEbook { get; }

        bool IsAudio { get; }

        bool IsLocalOnly { get; }

        bool IsSynchrobook { get; }

        bool IsTts { get; }

        PresentationMode PresentationMode { get; }

        /// <summary>
        /// Option, so a publication without a key yields none; IsEncrypted is a separate flag.
        /// </summary>
        Option<IPublicationKey> Key { get; }

        bool IsPlatformExtension { get; }

        bool IsManual { get; }

        Option<IPublicationRemovalData> RemovalData { get; }

        void UpdateAvailableVersion(long version);

        bool HasAnyContent();

        /// <summary>
        /// Takes Option&lt;byte[]&gt;, the same type as IPublicationContent.Hash, so a content's
        /// hash can be passed in directly, whether or not it has one.
        /// </summary>
        Option<IPublicationContent> GetContentByHash(Option<byte[]> hashOrNone);

        void AccessCountSynchronized();

        void RatingSynchronized();

        /// <summary>
        /// The second overload also takes timeSpentSeconds, an int like the TimeSpentSeconds
        /// property.
        /// </summary>
        void UpdateTotals(long totalAccessCount, long totalSecondsSpent);

        void UpdateTotals(long totalAccessCount, long totalSecondsSpent, int timeSpentSeconds);

        void SaveLocalPosition(long position);

        /// <summary>
        /// Setters that take an Option mirror the Option properties, so a value read as none can be
        /// written back unchanged.
        /// </summary>
        void UpdateEndDate(Option<DateTimeOffset> endDateOrNone);

        void UpdateLastAccess(Option<DateTimeOffset> lastAccessOrNone);

        /// <summary>
        /// Stores how the publication opens (reader or player), in its own write transaction.
        /// </summary>
        void UpdatePresentationMode(PresentationMode mode);

        void UpdateLastAccessPosition(Option<long> positionOrNone);

        void UpdateMeta(BookSync sync);

        void UpdateProgress(int progress);

        void UpdateSerializedRegions(string serializedRegions);

        void UpdateStartDate(Option<DateTimeOffset> startDateOrNone);

        void UpdateTimeSpentSeconds(int timeSpentSeconds);

        void UpdateTotalTimeSpentSeconds(long totalTimeSpentSeconds);

        bool HasAnyDownloadedContent();

        void UpdateDownloadDate(DateTimeOffset datetime);

        void UpdateFirstDownloadDate(DateTimeOffset dateTime);

        void UpdatePublishDate(DateTimeOffset dateTime);

        void UpdateAuthor(string author);

        void UpdateContentType(ContentType contentType);

        void UpdateIsLocalOnly(bool isLocalOnly);

        void UpdateDocumentSize(long documentSize);

        void UpdateVersion(long version);

        void UpdateFileName(string fileName);

        void UpdateCoverUrl(string coverUrl);

        bool IsEncrypted { get; }

        /// <summary>
        /// Download state is the IsDownloaded flag plus an int DownloadProgress, driven by
        /// MarkAsDownloaded, UpdateDownloadProgress and MarkAsNotDownloaded.
        /// </summary>
        void MarkAsDownloaded();

        void UpdateDownloadProgress(int progress);

        void MarkAsNotDownloaded();

        bool IsDownloaded { get; }

        int DownloadProgress { get; }

        bool IsAudiobookDownloaded();

        bool IsOnShelf(Guid shelfId);

        bool CanRemoveFiles();

        void UpdateActualDownload();

        bool RatingShown { get; }

        void SetRatingWasShown();

        int ReadingProgress { get; }

        Option<DateTimeOffset> TrashedDate { get; }

        void UpdateMetaDataSyncValue();

        /// <summary>
        /// AudiobookId is a property, while SynchrobookPartId below is a method; both return an
        /// Option&lt;Guid&gt;.
        /// </summary>
        Option<Guid> AudiobookId { get; }

        void SwitchedToAudioMode();

        void SaveLastAccess(Option<DateTimeOffset> date);

        bool HasEbookContent { get; }

        bool HasEbookContentOnShelf { get; }

        bool HasAudioContent { get; }

        bool HasAudioContentOnShelf { get; }

        bool HasEbookContentDownloaded { get; }

        bool HasAudioContentDownloaded { get; }

        bool HasTtsContent { get; }

        bool HasAudioBoughtInRetail { get; }

        bool HasAudioBoughtInUnlimited { get; }

        bool HasEbookBoughtInRetail { get; }

        bool HasEbookBoughtInUnlimited { get; }

        bool CanTextFragmentsBeSync();

        Option<string> PlaybackCoverUrl { get; }

        Option<Guid> SynchrobookPartId();

        bool CanBeAutoRated();

        void UpdateRating(int rating);

        bool CanBeShared();

        void IncreaseAccessCount();

        /// <summary>
        /// Returns one of the three PublicationLicenseState values.
        /// </summary>
        PublicationLicenseState CheckLicenseState();

        /// <summary>
        /// None when the publication has no synchrobook formats.
        /// </summary>
        Option<ISynchrobookFormats> SynchrobookFormats { get; }

        bool HideOnShelf { get; }

        void UpdateHideOnShelf(bool state);
    }
}
