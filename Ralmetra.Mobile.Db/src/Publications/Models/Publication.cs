/*
 * Stores one ebook or audiobook as a Realm object and exposes it through IEbook and IAudiobook.
 * Most raw values live in nullable or string properties ending in Value, and wrapper properties
 * turn them into Option values. OnPropertyChanged relays raw changes to those wrappers so
 * listeners see both. Most mutators wrap their assignments in this.Write, and several also resolve
 * services from IoCContainer, publish PublicationEvents or AudioPositionEvents, or copy a change
 * onto the linked partner. An ebook and an audiobook can point at each other through
 * LinkedAudiobookValue and LinkedEbookValue to form a synchrobook, and many Has... flags answer
 * for the pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Core.Api3.AvailableFormats;
using Ralmetra.Core.AudioPlayer.Events;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Core.Comm.Utils;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Events;
using Ralmetra.Mobile.Db.Models;
using Ralmetra.Mobile.Db.Publications.Stats;
using Ralmetra.Mobile.Db.Settings;
using Ralmetra.Mobile.Db.Shelves;
using Ralmetra.Mobile.Db.TextFragments.Models;
using Ralmetra.Mobile.IoC;
using Optional;
using Optional.Collections;
using Optional.Linq;
using Optional.Unsafe;
using Realms;

namespace Ralmetra.Mobile.Db.Publications.Models
{
    /// <summary>
    /// Derived properties are expression-bodied and recomputed on every read, so they always
    /// reflect the current stored values, including those of a linked partner publication.
    /// </summary>
    internal class Publication : RealmObject, IEbook, IAudiobook
    {
        /// <summary>
        /// Number of DateTime ticks in one millisecond; UpdateRating divides a tick difference by
        /// it, so RatingTimeSinceEditValue is stored in milliseconds.
        /// </summary>
        private const int Ticks = 10000;

        #region Global properties

        /// <summary>
        /// Primary key kept as text; each new instance gets a fresh GUID string, which LocalId
        /// parses back into a Guid.
        /// </summary>
        [PropertyChanged.DoNotNotify]
        [PrimaryKey]
        [Preserve]
        public string LocalIdValue { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Cache for the parsed LocalIdValue; None until LocalId is first read.
        /// </summary>
        private Option<Guid> _localId = Option.None<Guid>();

        public Guid LocalId
        {
            get
            {
                // Parses again while the cache is None or holds Guid.Empty. A null LocalIdValue
                // leaves it None, so LocalId returns Guid.Empty, and a non-GUID string makes
                // Guid.Parse throw.
                if (_localId.ValueOr(Guid.Empty) == Guid.Empty)
                    _localId = LocalIdValue.SomeNotNull().Map(Guid.Parse);

                return _localId.ValueOr(Guid.Empty);
            }
        }

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public long DocumentSize { get; set; }

        [Indexed]
        [PropertyChanged.DoNotNotify]
        [Preserve]
        public long RemoteId { get; set; }

        [Indexed]
        [PropertyChanged.DoNotNotify]
        [Preserve]
        public long Version { get; set; }

        [Required]
        [PropertyChanged.DoNotNotify]
        [Preserve]
        public string Title { get; set; }

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public string Author { get; set; }

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public DateTimeOffset DownloadDate { get; set; }

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public DateTimeOffset PublishDate { get; set; }

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public string FileName { get; set; }

        #endregion Global properties

        #region Options

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public long? LastAccessPositionValue { get; set; }

        /// <summary>
        /// Each wrapper like this turns a nullable stored value into an Option, with null becoming
        /// None.
        /// </summary>
        public Option<long> LastAccessPosition =>
            LastAccessPositionValue.ToOption();

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public DateTimeOffset? LastAccessValue { get; set; }

        public Option<DateTimeOffset> LastAccess =>
           LastAccessValue.ToOption();

        /// <summary>
        /// Prefers the position saved on this device over the last access position. With a local
        /// value of 1200 and an access value of 800 it gives 1200; with no local value it gives
        /// 800, or None if neither is stored.
        /// </summary>
        public Option<long> OpenPosition =>
            LastLocalPosition.HasValue
                ? LastLocalPosition
                : LastAccessPosition;

        /// <summary>
        /// Accesses counted locally since the last sync; IncreaseAccessCount adds one and
        /// AccessCountSynchronized resets it to 0.
        /// </summary>
        [PropertyChanged.DoNotNotify]
        [Preserve]
        public int AccessCount { get; set; }

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public string DescriptionValue { get; set; }

        public Option<string> Description =>
            DescriptionValue.SomeNotNull();

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public string IssueNameValue { get; set; }

        public Option<string> IssueName =>
            IssueNameValue.SomeNotNull();

        [Indexed]
        [PropertyChanged.DoNotNotify]
        [Preserve]
        public bool IsTrashed { get; set; }

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public DateTimeOffset? LastTrashedChangedValue { get; set; }

        public Option<DateTimeOffset> LastTrashedChanged =>
            LastTrashedChangedValue.ToOption();

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public int Progress { get; set; }

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public int TimeSpentSeconds { get; set; }

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public long TotalTimeSpentSeconds { get; set; }

        /// <summary>
        /// Overall access total; SaveLastAccess increments it locally, while UpdateMeta and
        /// UpdateTotals overwrite it with supplied values.
        /// </summary>
        [Indexed]
        [PropertyChanged.DoNotNotify]
        [Preserve]
        public long TotalAccessCount { get; set; }

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public DateTimeOffset? StartDateValue { get; set; }

        public Option<DateTimeOffset> StartDate =>
            StartDateValue.ToOption();

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public DateTimeOffset? EndDateValue { get; set; }

        public Option<DateTimeOffset> EndDate =>
            EndDateValue.ToOption();

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public bool IsSample { get; set; }

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public int ContentTypeValue { get; set; }

        /// <summary>
        /// Casts the stored integer without a range check, so a number with no matching ContentType
        /// member still comes back as that number.
        /// </summary>
        public ContentType ContentType =>
            (ContentType)ContentTypeValue;

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public long AvailableVersion { get; set; }

        [Indexed]
        [PropertyChanged.DoNotNotify]
        [Preserve]
        public bool IsUnlimited { get; set; }

        [PropertyChanged.DoNotNotify]
        [Preserve] // Nullable
        public bool? IsLibraryUnlimitedValue { get; set; }

        public Option<bool> IsLibraryUnlimited =>
            IsLibraryUnlimitedValue.ToOption();

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public string SerializedRegionsValue { get; set; }

        public Option<string> SerializedRegions =>
            SerializedRegionsValue.SomeNotNull();

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public DateTimeOffset? LastMetaDataSyncValue { get; set; }

        public Option<DateTimeOffset> LastMetaDataSync =>
            LastMetaDataSyncValue.ToOption();

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public DateTimeOffset? LastPositionModifiedValue { get; set; }

        public Option<DateTimeOffset> LastPositionModified =>
            LastPositionModifiedValue.ToOption();

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public DateTimeOffset FirstDownloadDate { get; set; }

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public long? LastLocalPositionValue { get; set; }

        public Option<long> LastLocalPosition =>
           LastLocalPositionValue.ToOption();

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public string CoverUrlValue { get; set; }

        public Option<string> CoverUrl =>
            CoverUrlValue.SomeNotNull();

        /// <summary>
        /// Ocena publikacji - o wartościach [1-5]
        /// Jeżeli użytkownik nie wystawił oceny: Null
        /// </summary>
        [PropertyChanged.DoNotNotify]
        [Preserve]
        public int? RatingValue { get; set; }

        public Option<int> Rating =>
            RatingValue.ToOption();

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public long? RatingTimeSinceEditValue { get; set; }

        /// <summary>
        /// Milliseconds between the last rating sync and the latest local edit, or 1 when no sync
        /// has happened; RatingSynchronized clears it.
        /// </summary>
        public Option<long> RatingTimeSinceEdit =>
            RatingTimeSinceEditValue.ToOption();

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public DateTimeOffset? LastRatingSyncValue { get; set; }

        public Option<DateTimeOffset> LastRatingSync =>
            LastRatingSyncValue.ToOption();

        /// <summary>
        /// Reports 100 as soon as an end date is set, whatever Progress holds; otherwise it returns
        /// Progress unchanged.
        /// </summary>
        public int ReadingProgress =>
            EndDate.Match(
                value =>
                    100,
                () =>
                    Progress
            );

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public DateTimeOffset? TrashedDateVale { get; set; }

        public Option<DateTimeOffset> TrashedDate =>
            TrashedDateVale.ToOption();

        #endregion Options

        #region Relationships

        //
        // Stats
        //
        [Backlink(nameof(TimeStats.PublicationValue))]
        [Preserve]
        public IQueryable<TimeStats> TimeStatsList { get; private set; } =
           Enumerable.Empty<TimeStats>()
                     .AsQueryable();

        /// <summary>
        /// Exposes the Realm backlink of TimeStats records whose PublicationValue points here; the
        /// empty queryable initializer keeps the sequence non-null until Realm supplies one.
        /// </summary>
        public IEnumerable<ITimeStats> Stats =>
            TimeStatsList;

        //
        // Content
        //
        [Backlink(nameof(PublicationContent.PublicationValue))]
        [Preserve]
        public IQueryable<PublicationContent> ContentListValue { get; private set; } =
            Enumerable.Empty<PublicationContent>()
                      .AsQueryable();

        public IEnumerable<IPublicationContent> ContentList =>
            ContentListValue;

        //
        // Bookmarks
        //
        [Backlink(nameof(TextFragment.PublicationValue))]
        [Preserve]
        public IQueryable<TextFragment> TextFragments { get; private set; } =
            Enumerable.Empty<TextFragment>().AsQueryable();

        /// <summary>
        /// Bookmarks and Quotes split the same TextFragments backlink by IsBookmark, so each
        /// fragment appears in exactly one of the two.
        /// </summary>
        public IEnumerable<IBookmark> Bookmarks =>
            TextFragments.Where(x => x.IsBookmark);

        //
        // Shelves
        //
        [Backlink(nameof(Shelf.PublicationList))]
        [Preserve]
        public IQueryable<Shelf> ShelfList { get; private set; } =
            Enumerable.Empty<Shelf>().AsQueryable();

        /// <summary>
        /// Shelves whose PublicationList contains this publication; IsOnShelf searches the same
        /// backlink.
        /// </summary>
        public IEnumerable<IShelf> Shelves =>
            ShelfList;

        //
        // Pages
        //
        [PropertyChanged.DoNotNotify]
        [Preserve]
        public int TotalRalmetraPages { get; set; }

        //
        // Audio
        //
        [PropertyChanged.DoNotNotify]
        [Preserve]
        public bool HasLinkedAudio { get; set; }

        /// <summary>
        /// The Synced fields hold a copy of the linked audiobook's TTS flag, voice name and
        /// duration. UpdateLinkedAudiobook writes them and ResetLinkedAudiobook clears them.
        /// </summary>
        [PropertyChanged.DoNotNotify]
        [Preserve]
        public bool SyncedAudioIsTts { get; set; }

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public string SyncedAudioVoiceName { get; set; }

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public long? SyncedAudioDurationValue { get; set; }

        /// <summary>
        /// Stored as milliseconds, so 90000 becomes 1 minute 30 seconds; null gives None.
        /// </summary>
        public Option<TimeSpan> SyncedAudioDuration =>
            SyncedAudioDurationValue.ToOption()
                                    .Map(x => TimeSpan.FromMilliseconds(x));

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public string AudioVoiceName { get; set; }

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public long AudioDurationValue { get; set; }

        /// <summary>
        /// Not nullable, so an unset value reads as TimeSpan.Zero.
        /// </summary>
        public TimeSpan AudioDuration => TimeSpan.FromMilliseconds(AudioDurationValue);

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public bool IsTts { get; set; }

        /// <summary>
        /// Chapters of an audiobook, found through each AudioChapter's PublicationValue; the
        /// download checks scan them and RemoveChapters deletes them.
        /// </summary>
        [Backlink(nameof(AudioChapter.PublicationValue))]
        [Preserve]
        public IQueryable<AudioChapter> AudioItemList { get; private set; } =
           Enumerable.Empty<AudioChapter>()
                     .AsQueryable();

        public IEnumerable<IAudioChapter> Chapters =>
            AudioItemList;

        /// <summary>
        /// As an audiobook, this is part of a synchrobook exactly when it points at an ebook.
        /// </summary>
        bool IAudiobook.IsPartOfSynchrobook =>
            LinkedEbook.HasValue;

        #endregion Relationships

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public PublicationKey KeyValue { get; set; }

        /// <summary>
        /// None when no key object is stored; IsEncrypted is derived from this.
        /// </summary>
        public Option<IPublicationKey> Key =>
            KeyValue.SomeNotNull()
                    .Map<IPublicationKey>(k => k);

        [Preserve]
        [PropertyChanged.DoNotNotify]
        public PublicationRemovalData RemovalDataValue { get; set; }

        public Option<IPublicationRemovalData> RemovalData =>
            RemovalDataValue.SomeNotNull()
                            .Map<IPublicationRemovalData>(rd => rd);

        /// <summary>
        /// The cast means only the concrete Publication type can be linked; any other IEbook
        /// implementation throws InvalidCastException. Only this side's reference is set, so the
        /// partner needs its own call to point back.
        /// </summary>
        public void UpdateLinkedEbook(IEbook ebook) =>
            this.Write(() =>
            LinkedEbookValue = (Publication)ebook);

        public void ResetLinkedEbook() =>
            this.Write(() =>
                LinkedEbookValue = null);

        /// <summary>
        /// Besides storing the reference, copies the audiobook's duration in whole milliseconds,
        /// its voice name and its TTS flag into the Synced fields, and sets HasLinkedAudio.
        /// </summary>
        public void UpdateLinkedAudiobook(IAudiobook audiobook) =>
            this.Write(() =>
            {
                LinkedAudiobookValue = (Publication)audiobook;
                HasLinkedAudio
                    = true;
                SyncedAudioDurationValue
                    = (long)audiobook.AudioDuration.TotalMilliseconds;
                SyncedAudioVoiceName
                    = audiobook.AudioVoiceName;
                SyncedAudioIsTts
                    = audiobook.IsTts;
            });

        /// <summary>
        /// Undoes UpdateLinkedAudiobook field by field; the voice name goes back to an empty
        /// string, not null.
        /// </summary>
        public void ResetLinkedAudiobook() =>
            this.Write(() =>
            {
                LinkedAudiobookValue
                    = null;
                HasLinkedAudio
                    = false;
                SyncedAudioDurationValue
                    = null;
                SyncedAudioVoiceName
                    = string.Empty;
                SyncedAudioIsTts
                    = false;
            });

        /// <summary>
        /// Builds the content record through the IPublicationFactory resolved from the container
        /// and sets its PublicationValue so the ContentListValue backlink includes it. It is then
        /// added with update set to false, so Realm treats it as a new object rather than updating
        /// an existing one.
        /// </summary>
        public void StoreContent(FileMetadata meta, short order) =>
            this.Write(() =>
            {
                var content = (PublicationContent)
                              IoCContainer.Instance
                                          .Resolve<IPublicationFactory>()
                                          .CreatePublicationContent(this, meta, order);

                content.PublicationValue = this;
                Realm.Add
                    (content,
                     false);
            });

        /// <summary>
        /// Casts to PublicationContent, so only the concrete Realm type can be removed; the removal
        /// runs through RemoveInTransaction rather than this.Write.
        /// </summary>
        public void DeleteContent(IPublicationContent content) =>
            Realm.RemoveInTransaction
                ((PublicationContent)content);

        public void UpdatePresentationMode(PresentationMode mode) =>
            this.Write(()
                           => PresentationModeValue = (int)mode);

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public int PresentationModeValue { get; set; }

        public PresentationMode PresentationMode => (PresentationMode)PresentationModeValue;

        /// <summary>
        /// Dispatches to the explicit interface members. An ebook asks whether it has a linked
        /// audiobook; anything else, audio included, asks whether it has a linked ebook.
        /// </summary>
        public bool IsSynchrobook => this.IsEbook
                                         ? ((IEbook)this).IsPartOfSynchrobook
                                         : ((IAudiobook)this).IsPartOfSynchrobook;

        public bool IsEbook => ContentType == ContentType.EBook;

        public bool IsAudio => ContentType == ContentType.Audio;

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public bool IsLocalOnly { get; set; }

        bool IEbook.IsPartOfSynchrobook =>
            LinkedAudiobook.HasValue;

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public Publication LinkedAudiobookValue { get; set; }

        public Option<IAudiobook> LinkedAudiobook =>
            LinkedAudiobookValue.SomeNotNull()
                                .Map<IAudiobook>(publication => publication);

        public IEnumerable<IQuote> Quotes =>
            TextFragments.Where(x =>x.IsBookmark== false);


        [PropertyChanged.DoNotNotify]
        [Preserve]
        public Publication LinkedEbookValue { get; set; }

        public Option<IEbook> LinkedEbook =>
            LinkedEbookValue.SomeNotNull()
                            .Map<IEbook>(publication => publication);

        /// <summary>
        /// Negative remote ids mark platform extension items, which HasAnyDownloadedContent always
        /// counts as downloaded.
        /// </summary>
        public bool IsPlatformExtension => RemoteId < 0;

        /// <summary>
        /// Always false for this type, so every check below that tests IsManual depends only on its
        /// other conditions.
        /// </summary>
        public bool IsManual => false;

        public void UpdateAvailableVersion(long version) =>
            this.Write(()
                           => AvailableVersion = version);

        /// <summary>
        /// Ebooks check for content records, while every other content type checks for audio
        /// chapters.
        /// </summary>
        public bool HasAnyContent()
        {
            if (IsEbook)
                return ContentList.Any();

            return AudioItemList
                .Any();
        }

        /// <summary>
        /// None in gives None out; otherwise it returns the first content whose stored hash equals
        /// the given bytes, or None when nothing matches.
        /// </summary>
        public Option<IPublicationContent> GetContentByHash(Option<byte[]> hashOrNone) =>
            hashOrNone.FlatMap(
                hash =>
                    ContentListValue
                        .Where(x => x.HashValue == hash)
                        .FirstOrNone()
                        .Map<IPublicationContent>(c => c)
            );

        public void UpdateMetaDataSyncValue() =>
            this.Write(()
                           => LastMetaDataSyncValue = DateTimeOffset.Now);

        /// <summary>
        /// An audiobook returns its own LocalId; any other type returns the linked audiobook's id,
        /// or None when unlinked.
        /// </summary>
        public Option<Guid> AudiobookId =>
            this.IsAudio
                ? LocalId.Some()
                : LinkedAudiobook.Map(audio => audio.LocalId);

        /// <summary>
        /// Same effect as UpdatePresentationMode(PresentationMode.Audio).
        /// </summary>
        public void SwitchedToAudioMode() =>
            this.Write(()
                           => PresentationModeValue = (int)PresentationMode.Audio);

        public bool CanTextFragmentsBeSync() =>
            !IsSample &&
            !IsLocalOnly &&
            !IsManual;

        /// <summary>
        /// Resets the pending access count to 0 and, through UpdateMetaDataSyncValue, stamps
        /// LastMetaDataSyncValue with the current time.
        /// </summary>
        public void AccessCountSynchronized() =>
            this.Write(() =>
            {
                AccessCount = 0;
                UpdateMetaDataSyncValue();
            });

        /// <summary>
        /// Clearing the edit interval and stamping LastRatingSyncValue means the next UpdateRating
        /// measures elapsed time from this moment.
        /// </summary>
        public void RatingSynchronized() =>
            this.Write(() =>
            {
                RatingTimeSinceEditValue = null;
                LastRatingSyncValue = DateTimeOffset.Now;
            });

        /// <summary>
        /// Applies both totals through the two-argument overload, then sets TimeSpentSeconds.
        /// </summary>
        public void UpdateTotals(long totalAccessCount, long totalSecondsSpent, int timeSpentSeconds) =>
            this.Write(() =>
            {
                UpdateTotals(totalAccessCount, totalSecondsSpent);
                TimeSpentSeconds = timeSpentSeconds;
            });

        public void UpdateTotals(long totalAccessCount, long totalSecondsSpent) =>
            this.Write(() =>
            {
                TotalAccessCount = (int)totalAccessCount;
                TotalTimeSpentSeconds = (int)totalSecondsSpent;
            });

        /// <summary>
        /// Order matters here. UpdateLastAccessPosition runs first and may already set the local
        /// position when auto sync is off, and SaveLastAccess counts one access. The last two
        /// assignments then always set LastLocalPositionValue to position and refresh the
        /// modification time.
        /// </summary>
        public void SaveLocalPosition(long position)
        {
            this.Write(() =>
            {
                UpdateLastAccessPosition(position.Some());
                SaveLastAccess(DateTimeOffset.Now.Some());
                LastLocalPositionValue = position;
                LastPositionModifiedValue = DateTimeOffset.Now;
            });
            // Published only for audiobooks and only after the write block finishes, carrying this
            // publication's LocalId and the new position.
            if (IsAudio)
            {
                AudioPositionEvents.AudioPositionChanged
                                   .Publish(LocalId, position);
            }
        }

        /// <summary>
        /// Each call counts one access and sets StartDateValue only when none exists yet; a None
        /// argument clears LastAccessValue but still increments the total.
        /// </summary>
        public void SaveLastAccess(Option<DateTimeOffset> dateOrNone) =>
            this.Write(() =>
            {
                TotalAccessCount += 1;
                if (!StartDate.HasValue)
                    StartDateValue = DateTimeOffset.Now;
                LastAccessValue = dateOrNone.ToNullable();
            });

        public void IncreaseAccessCount() =>
            this.Write(()
                           => AccessCount += 1);

        /// <summary>
        /// With no removal data the license is treated as Valid.
        /// </summary>
        public PublicationLicenseState CheckLicenseState() =>
            RemovalData.Match(
                removalData =>
                {
                    var serverTimeToDeleteFromDevice =
                        removalData
                            .ServerSyncTimeUtc
                            .AddTicks(removalData.RelativeTicksToDeleteFromDevice);

                    var serverTimeToDeleteFromServer =
                        removalData
                            .ServerSyncTimeUtc
                            .AddTicks(removalData.RelativeTicksToDeleteFromServer);

                    var deviceTime =
                        DateTimeOffset.Now;

                    // Both deadlines are tick offsets from the server sync time. With offsets of
                    // 10 days to leave the device and 5 days to leave the server, a device clock 7
                    // days after sync gives NotAvailableForDownload and 11 days gives Expired. The
                    // device deadline is checked first, so it wins once both have passed.
                    return deviceTime >= serverTimeToDeleteFromDevice
                               ? PublicationLicenseState.Expired
                               : deviceTime >= serverTimeToDeleteFromServer
                                   ? PublicationLicenseState.NotAvailableForDownload
                                   : PublicationLicenseState.Valid;
                },
                () => PublicationLicenseState.Valid);

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public SynchrobookFormats AvailableFormats { get; set; }

        public Option<ISynchrobookFormats> SynchrobookFormats =>
            AvailableFormats.SomeNotNull()
                            .Map<ISynchrobookFormats>(x => x);

        [PropertyChanged.DoNotNotify]
        [Indexed]
        [Preserve]
        public bool HideOnShelf { get; set; }

        /// <summary>
        /// HasEbookContent and HasAudioContent ignore a trashed partner, while the OnShelf variants
        /// count any linked partner. For example, an audiobook linked to a trashed ebook has no
        /// ebook content but does have ebook content on shelf.
        /// </summary>
        public bool HasEbookContent =>
            IsEbook ||
            (IsAudio &&
             LinkedEbook.Where(x => !x.IsTrashed)
                        .HasValue);

        public bool HasEbookContentOnShelf =>
            IsEbook ||
            (IsAudio &&
             LinkedEbook.HasValue);

        public bool HasAudioContent =>
            IsAudio ||
            (IsEbook &&
             LinkedAudiobook.Where(x => !x.IsTrashed)
                            .HasValue);

        public bool HasAudioContentOnShelf =>
            IsAudio ||
            (IsEbook &&
             LinkedAudiobook.HasValue);

        /// <summary>
        /// For an audiobook this uses the partner ebook's IsDownloaded, which means a
        /// DownloadProgress of exactly 100.
        /// </summary>
        public bool HasEbookContentDownloaded =>
            (IsEbook &&
             IsDownloaded) ||
            (IsAudio &&
             LinkedEbook.Where(x => x.IsDownloaded)
                        .HasValue);

        /// <summary>
        /// Audio counts as downloaded when at least one chapter is downloaded and DownloadProgress
        /// is above 0; when this is the ebook, the same two checks are applied to the linked
        /// audiobook.
        /// </summary>
        public bool HasAudioContentDownloaded =>
            (IsAudio &&
             IsAudiobookDownloaded() &&
             DownloadProgress > 0) ||
            (IsEbook &&
             LinkedAudiobook.Where(x => x.IsAudiobookDownloaded() &&
                                        x.DownloadProgress > 0)
                            .HasValue);

        /// <summary>
        /// An audiobook reports its own IsTts; any other type reports whether a linked audiobook is
        /// TTS.
        /// </summary>
        public bool HasTtsContent =>
            IsAudio
                ? IsTts
                : LinkedAudiobook.Where(x => x.IsTts)
                                 .HasValue;

        /// <summary>
        /// For the audiobook itself only IsUnlimited decides. Seen from the ebook, a TTS partner
        /// never counts as bought, either in retail or in unlimited.
        /// </summary>
        public bool HasAudioBoughtInRetail =>
            IsAudio
                ? !IsUnlimited
                : LinkedAudiobook.Where(x => !x.IsTts &&
                                             !x.IsUnlimited)
                                 .HasValue;

        public bool HasAudioBoughtInUnlimited =>
            IsAudio
                ? IsUnlimited
                : LinkedAudiobook.Where(x => !x.IsTts &&
                                             x.IsUnlimited)
                                 .HasValue;

        /// <summary>
        /// Mirrors the audio pair without a TTS filter: the ebook's own IsUnlimited decides, or the
        /// linked ebook's when this is the audiobook.
        /// </summary>
        public bool HasEbookBoughtInRetail =>
            IsEbook
                ? !IsUnlimited
                : LinkedEbook.Where(x => !x.IsUnlimited)
                             .HasValue;

        public bool HasEbookBoughtInUnlimited =>
            IsEbook
                ? IsUnlimited
                : LinkedEbook.Where(x => x.IsUnlimited)
                             .HasValue;

        /// <summary>
        /// None clears the end date, which makes ReadingProgress fall back to Progress.
        /// </summary>
        public void UpdateEndDate(Option<DateTimeOffset> endDateOrNone) =>
            this.Write(()
                           => EndDateValue = endDateOrNone.ToNullable());

        public void UpdateLastAccess(Option<DateTimeOffset> lastAccessOrNone) =>
            this.Write(()
                           => LastAccessValue = lastAccessOrNone.ToNullable());

        /// <summary>
        /// Stores the access position and, when no local position exists yet, stamps the
        /// modification time. The auto sync setting is read from the container on every call; when
        /// it is off, the same value is also copied into the local position, so OpenPosition
        /// follows it.
        /// </summary>
        public void UpdateLastAccessPosition(Option<long> positionOrNone) =>
            this.Write(() =>
            {
                LastAccessPositionValue = positionOrNone.ToNullable();

                if (!LastLocalPosition.HasValue)
                    LastPositionModifiedValue = DateTimeOffset.Now;

                var autoSyncEnabled = IoCContainer.Instance
                                                  .Resolve<ISettingsReader>()
                                                  .GetSettings<bool>(appConfig => appConfig.AutoSyncEnabled);

                if (!autoSyncEnabled)
                {
                    LastLocalPositionValue = positionOrNone.ToNullable();
                    LastPositionModifiedValue = DateTimeOffset.Now;
                }
            });

        /// <summary>
        /// Overwrites local reading metadata with the values in sync. AccessCount is applied only
        /// when present, while end date, start date, progress and time spent are always replaced,
        /// null dates included.
        /// </summary>
        public void UpdateMeta(BookSync sync) => this.Write(() =>
        {
            if (sync.AccessCount != null) TotalAccessCount = sync.AccessCount.Value;

            // Compared before the overwrite so the event below fires only on a real change, such
            // as null to a date or one date to another.
            var endDateChanged = EndDateValue != (DateTimeOffset?)sync.EndDate;

            EndDateValue    = (DateTimeOffset?)sync.EndDate;
            Progress        = sync.Progress.AdjustProgress();
            StartDateValue  = (DateTimeOffset?)sync.StartDate;
            TotalTimeSpentSeconds   = sync.TimeSpent;
            LastMetaDataSyncValue = DateTimeOffset.Now;

            if (endDateChanged)
                PublicationEvents.EndDateHasChanged.Publish();
        });

        /// <summary>
        /// The adjusted value goes to this publication and, in a synchrobook, also to its partner,
        /// so both halves show the same progress. IsSynchrobook guarantees the matching link is set
        /// before it is dereferenced.
        /// </summary>
        public void UpdateProgress(int progress) => this.Write(() =>
        {
            var p = progress.AdjustProgress();

            if (IsSynchrobook &&
                IsAudio)
            {
                LinkedEbookValue.Progress = p;
            }
            else if (IsSynchrobook &&
                     IsEbook)
            {
                LinkedAudiobookValue.Progress = p;
            }
            Progress       = p;
        });

        public void UpdateSerializedRegions(string serializedRegions) =>
            this.Write(()
                           => SerializedRegionsValue = serializedRegions);

        public void UpdateStartDate(Option<DateTimeOffset> startDateOrNone) =>
            this.Write(()
                           => StartDateValue = startDateOrNone.ToNullable());

        public void UpdateTimeSpentSeconds(int timeSpentSeconds) =>
            this.Write(()
                           => TimeSpentSeconds = timeSpentSeconds);

        public void UpdateTotalTimeSpentSeconds(long totalTimeSpentSeconds) =>
            this.Write(()
                           => TotalTimeSpentSeconds = totalTimeSpentSeconds);

        public void UpdateRating(int rating) =>
            UpdateRating(rating,
                         true);

        /// <summary>
        /// Requires a Valid license state, so a publication past either removal deadline can't be
        /// shared.
        /// </summary>
        public bool CanBeShared() => !IsManual &&
                                     !IsLocalOnly &&
                                     CheckLicenseState() == PublicationLicenseState.Valid;

        /// <summary>
        /// Stores the rating and sets RatingTimeSinceEditValue to 1 when no rating sync has
        /// happened. Otherwise it stores the milliseconds since the last sync: an edit 2 seconds
        /// after a sync gives 20,000,000 ticks divided by 10000, which is 2000.
        /// </summary>
        private void UpdateRating(int rating,
                                  bool handleSynchrobook) =>
            this.Write(() =>
            {
                RatingValue = rating;
                LastRatingSync.Match
                    (none:
                     () => RatingTimeSinceEditValue = 1,
                     some: value =>
                     {
                         RatingTimeSinceEditValue =
                             (DateTimeOffset.Now.Ticks - value.Ticks) / Ticks;
                     });
                // Partner calls pass false so the partner doesn't rate this publication back,
                // which would otherwise recurse without end.
                if (!handleSynchrobook)
                    return;

                // The partner computes its own interval from its own LastRatingSync, so the two
                // stored values can differ.
                if (this.IsAudio && this.IsSynchrobook)
                {
                    LinkedEbookValue
                        .SomeNotNull()
                        .MatchSome(ebook =>
                        {
                            ebook.UpdateRating(rating,
                                               handleSynchrobook: false);
                        });
                }
                else if (this.IsEbook && this.IsSynchrobook)
                {
                    LinkedAudiobookValue
                    .SomeNotNull()
                    .MatchSome(audiobook =>
                    {
                        audiobook.UpdateRating(rating,
                                               handleSynchrobook: false);
                    });
                }
            });

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public int TotalSeconds { get; set; }

        #region IPlaybackEntry

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public string PlaybackCoverUrlValue { get; set; }

        public Option<string> PlaybackCoverUrl => PlaybackCoverUrlValue.SomeNotNull();

        #endregion IPlaybackEntry

        /// <summary>
        /// Returns the LocalId of the other half of a synchrobook: the audiobook when this is an
        /// ebook and the ebook otherwise. It returns None when not linked.
        /// </summary>
        public Option<Guid> SynchrobookPartId() =>
            !this.IsSynchrobook
                ? Option.None<Guid>()
                : this.IsEbook ?
                           this.LinkedAudiobook.Map(x => x.LocalId)
                         : this.LinkedEbook.Map(x => x.LocalId);

        /// <summary>
        /// True only for a publication that has no rating, has not been prompted, and is neither a
        /// sample nor local-only.
        /// </summary>
        public bool CanBeAutoRated() =>
            !RatingShown &&
            !Rating.HasValue &&
            !IsSample &&
            !IsLocalOnly &&
            !IsManual;

        /// <summary>
        /// Samples, manual items and platform extension items always count as downloaded. Otherwise
        /// ebooks need a DownloadProgress of 100 and other types need at least one downloaded
        /// chapter.
        /// </summary>
        public bool HasAnyDownloadedContent() =>
            IsSample || IsManual || IsPlatformExtension ?
                       true
                     : IsEbook ? IsEbookDownloaded() : IsAudiobookDownloaded();

        public void UpdateDownloadDate(DateTimeOffset datetime) => this.Write(()
                                                                                     => DownloadDate
                                                                                            = datetime);

        public void UpdateFirstDownloadDate(DateTimeOffset dateTime) => this.Write(()
                                                                                         => FirstDownloadDate
                                                                                                = dateTime);

        public void UpdatePublishDate(DateTimeOffset dateTime) => this.Write(()
                                                                                   => PublishDate
                                                                                          = dateTime);

        public void UpdateAuthor(string author) => this.Write(()
                                                                    => Author
                                                                           = author);

        public void UpdateContentType(ContentType contentType) => this.Write(()
                                                                                   => ContentTypeValue
                                                                                          = (int)contentType);

        public void UpdateIsLocalOnly(bool isLocalOnly) => this.Write(()
                                                                            => IsLocalOnly
                                                                                   = isLocalOnly);

        public void UpdateDocumentSize(long documentSize) => this.Write(()
                                                                              => DocumentSize
                                                                                     = documentSize);

        public void UpdateVersion(long version) => this.Write(()
                                                                    => Version
                                                                           = version);

        public void UpdateFileName(string fileName) => this.Write(()
                                                                        => FileName
                                                                               = fileName);

        public void UpdateCoverUrl(string coverUrl) => this.Write(()
                                                                        => CoverUrlValue
                                                                               = coverUrl);

        /// <summary>
        /// Any stored key makes the publication count as encrypted; the key's contents are not
        /// examined.
        /// </summary>
        public bool IsEncrypted => Key.Map(_ => true)
                                      .ValueOr(false);

        public void MarkAsDownloaded() =>
            UpdateDownloadProgress(100);

        public void MarkAsNotDownloaded() =>
            UpdateDownloadProgress(0);

        /// <summary>
        /// The previous state is captured before writing, so the ready-to-open event is published
        /// only when the 100 mark is crossed. Going from 99 to 100 or from 100 to 40 publishes;
        /// going from 100 to 100 or from 20 to 60 does not.
        /// </summary>
        public void UpdateDownloadProgress(int progress)
        {
            var isDownloaded = DownloadProgress == 100;

            this.Write(() =>
            {
                if (IsEbook)
                {
                    // For ebooks, the first EBook content record also receives the progress value,
                    // before the publication's own value is capped.
                    ContentList.FirstOrNone(x => x.ContentType == ContentType.EBook)
                               .MatchSome(content => content.UpdateDownloadProgress(progress));
                }

                // Capped at 100, so a caller passing more still sees IsDownloaded as true.
                DownloadProgress = Math.Min(100, progress);
            });

            if ((DownloadProgress == 100 && !isDownloaded)
                || (isDownloaded && DownloadProgress != 100))
            {
                PublicationEvents.PublicationIsReadyToOpenChanged.Publish();
            }
        }

        /// <summary>
        /// Recomputes DownloadProgress from what is actually on the device instead of taking a
        /// value, then publishes the ready-to-open event under the same crossing rule as
        /// UpdateDownloadProgress.
        /// </summary>
        public void UpdateActualDownload()
        {
            var isDownloaded = DownloadProgress == 100;

            this.Write(() =>
            {
                if (IsAudio)
                {
                    // For audio, a sample, manual or platform extension item, or any downloaded
                    // chapter, gives 100. Otherwise the result is the highest chapter progress, or
                    // 0 when there are no chapters.
                    if (HasAnyDownloadedContent())
                    {
                        DownloadProgress = 100;
                        return;
                    }

                    DownloadProgress = Chapters.IsEmpty() ? 0 : Chapters.Max(x => x.DownloadProgress);
                    return;
                }

                // For an ebook, measures the downloaded bytes of the first EBook content, stores
                // them on the content and derives a floored percentage; 2,500,000 of 10,000,000
                // bytes gives 25. Content already flagged downloaded gives 100, and without EBook
                // content the value stays unchanged.
                ContentList
                    .FirstOrNone(x => x.ContentType == Common.Data.ContentType.EBook)
                    .MatchSome
                        (content =>
                        {
                            var downBytes         = IoCContainer.Instance
                                                                .Resolve<IPublicationFileService>()
                                                                .GetDownloadedBytes(content);
                            content.UpdateDownloadedSize(downBytes);
                            var downloadedPercent = Math.Floor(100 * ((double)downBytes).SafeDivide(content.Size));
                            DownloadProgress = Math
                                .Min
                                    (100,
                                     content.IsDownloaded
                                         ? 100
                                         : (int)downloadedPercent);
                        });
            });

            if ((DownloadProgress == 100 && !isDownloaded)
                || (isDownloaded && DownloadProgress != 100))
            {
                PublicationEvents.PublicationIsReadyToOpenChanged.Publish();
            }
        }

        /// <summary>
        /// Informacja o tym czy użytkownikowi pokazano okno oceniania książki
        /// </summary>
        [PropertyChanged.DoNotNotify]
        [Preserve]
        public bool RatingShown { get; set; }

        /// <summary>
        /// Returns early when already set, which avoids a write. Otherwise it flags this
        /// publication and, in a synchrobook, its partner, so neither half prompts again.
        /// </summary>
        public void SetRatingWasShown()
        {
            if (RatingShown)
                return;

            this.Write(()
                           =>
                       {
                           RatingShown = true;

                           if (this.IsAudio && this.IsSynchrobook)
                           {
                               LinkedEbookValue
                                   .SomeNotNull()
                                   .MatchSome(audiobook =>
                                   {
                                       audiobook.RatingShown = true;
                                   });
                           }
                           else if (this.IsEbook && this.IsSynchrobook)
                           {
                               LinkedAudiobookValue
                                   .SomeNotNull()
                                   .MatchSome(audiobook =>
                                   {
                                       audiobook.RatingShown = true;
                                   });
                           }
                       });
        }

        public bool IsDownloaded => DownloadProgress == 100;

        [PropertyChanged.DoNotNotify]
        [Preserve]
        public int DownloadProgress { get; set; }

        /// <summary>
        /// Looks for the first downloaded chapter, so the result is true when any chapter is
        /// downloaded, not only when all are.
        /// </summary>
        public bool IsAudiobookDownloaded()
        {
            var chapter = Chapters
                .FirstOrNone(x => x.IsDownloaded);

            return chapter
                .Map(x => x.IsDownloaded)
                .ValueOr(false);
        }

        private bool IsEbookDownloaded() =>
            DownloadProgress == 100;

        /// <summary>
        /// Matches by comparing the shelf's stored id string with shelfId.ToString(), so the stored
        /// id must use the same textual GUID format.
        /// </summary>
        public bool IsOnShelf(Guid shelfId) =>
            this.ShelfList
                .FirstOrNone(x => x.LocalIdValue == shelfId.ToString())
                .HasValue;

        /// <summary>
        /// Local-only items can always have their files removed. Ebooks need some download progress
        /// and audiobooks need a chapter with progress; any other content type returns false.
        /// </summary>
        public bool CanRemoveFiles()
        {
            if (IsLocalOnly)
                return true;

            if (IsEbook)
                return DownloadProgress > 0;

            if (IsAudio)
                return Chapters.Any(x => x.DownloadProgress > 0);

            return false;
        }

        /// <summary>
        /// Does nothing for non-audio items. For audio it deletes every chapter object from Realm
        /// in one write and leaves DownloadProgress untouched.
        /// </summary>
        public void RemoveChapters()
        {
            if (!IsAudio)
                return;

            this.Write(()
                           => Realm.RemoveRange(AudioItemList));
        }

        public void UpdateHideOnShelf(bool state) =>
            this.Write(()
                           => HideOnShelf = state);

        #region RealmLifecycleHooks

        /// <summary>
        /// The base call raises the raw property's own notification. Each mapped case below also
        /// raises the wrapper or derived property that reads from it, so bindings on those refresh
        /// too. Properties not listed raise only their own name.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            switch (propertyName)
            {
                case nameof(LastAccessPositionValue):
                    RaisePropertyChanged(nameof(LastAccessPosition));

                    break;

                case nameof(LastAccessValue):
                    RaisePropertyChanged(nameof(LastAccess));

                    break;

                case nameof(DescriptionValue):
                    RaisePropertyChanged(nameof(Description));

                    break;

                case nameof(IssueNameValue):
                    RaisePropertyChanged(nameof(IssueName));

                    break;

                case nameof(StartDateValue):
                    RaisePropertyChanged(nameof(StartDate));

                    break;

                // The end date feeds both EndDate and ReadingProgress, which becomes 100 once an
                // end date exists, and its change also publishes the end-date event.
                case nameof(EndDateValue):
                    RaisePropertyChanged(nameof(EndDate));
                    RaisePropertyChanged(nameof(ReadingProgress));

                    PublicationEvents.EndDateHasChanged.Publish();

                    break;

                case nameof(ContentTypeValue):
                    RaisePropertyChanged(nameof(ContentType));

                    break;

                case nameof(SerializedRegionsValue):
                    RaisePropertyChanged(nameof(SerializedRegions));

                    break;

                case nameof(LastMetaDataSyncValue):
                    RaisePropertyChanged(nameof(LastMetaDataSync));

                    break;

                case nameof(LastPositionModifiedValue):
                    RaisePropertyChanged(nameof(LastPositionModified));

                    break;

                case nameof(LastLocalPositionValue):
                    RaisePropertyChanged(nameof(LastLocalPosition));

                    break;

                case nameof(CoverUrlValue):
                    RaisePropertyChanged(nameof(CoverUrl));

                    break;

                case nameof(RatingValue):
                    RaisePropertyChanged(nameof(Rating));

                    break;

                case nameof(RatingTimeSinceEditValue):
                    RaisePropertyChanged(nameof(RatingTimeSinceEdit));

                    break;

                case nameof(LastRatingSyncValue):
                    RaisePropertyChanged(nameof(LastRatingSync));

                    break;

                case nameof(SyncedAudioDurationValue):
                    RaisePropertyChanged(nameof(SyncedAudioDuration));

                    break;

                case nameof(AudioDurationValue):
                    RaisePropertyChanged(nameof(AudioDuration));

                    break;

                case nameof(KeyValue):
                    RaisePropertyChanged(nameof(Key));

                    break;

                case nameof(LinkedAudiobookValue):
                    RaisePropertyChanged(nameof(LinkedAudiobook));

                    break;

                case nameof(LinkedEbookValue):
                    RaisePropertyChanged(nameof(LinkedEbook));

                    break;

                case nameof(LastTrashedChangedValue):
                    RaisePropertyChanged(nameof(LastTrashedChanged));

                    break;

                // Only IsDownloaded is raised here; flags such as HasEbookContentDownloaded get no
                // notification from this case.
                case nameof(DownloadProgress):
                    RaisePropertyChanged(nameof(IsDownloaded));

                    break;

                case nameof(PresentationModeValue):
                    RaisePropertyChanged(nameof(PresentationMode));

                    break;

                case nameof(Progress):
                    RaisePropertyChanged(nameof(ReadingProgress));

                    break;

                case nameof(TrashedDateVale):
                    RaisePropertyChanged(nameof(TrashedDate));

                    break;

                case nameof(IsLibraryUnlimitedValue):
                    RaisePropertyChanged(nameof(IsLibraryUnlimited));

                    break;

                case nameof(RemovalDataValue):
                    RaisePropertyChanged(nameof(RemovalData));

                    break;

                case nameof(AvailableFormats):
                    RaisePropertyChanged(nameof(SynchrobookFormats));
                    break;
            }
        }

        #endregion RealmLifecycleHooks

        #region Object

        /// <summary>
        /// Includes only the identifiers, version and publish date, which is enough to tell records
        /// apart in logs.
        /// </summary>
        public override string ToString() =>
            $"{nameof(LocalId)}: {LocalId}, " +
            $"{nameof(RemoteId)}: {RemoteId}, " +
            $"{nameof(Version)}: {Version}, " +
            $"{nameof(PublishDate)}: {PublishDate}";

        #endregion Object
    }
}
