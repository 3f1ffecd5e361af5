/*
 * Settable record of one publication version: remote id, version numbers, sizes, dates, reading
 * positions and counters, trash state, rating, audio details, linked ebook or audiobook fields,
 * and PresentationMode. Fields with no value of their own are nullable, and value-type properties
 * default to zero, false or DateTime.MinValue.
 */
using System;
using Ralmetra.Mobile.Common.Data;

namespace Ralmetra.Mobile.LegacyDB.Models.Publications
{
    public class VersionInfoDto
    {
        private bool _isRevoked;
        private DateTime? _firstDownloadDate;
        private string _mappingFilePath;
        private long? _linkedAudiobookId;

        public long Id { get; set; }
        public long RemoteId { get; set; }
        public long DocumentSize { get; set; }
        /// <summary>
        /// Version and AvailableVersion are separate longs, and nothing here compares or orders
        /// them.
        /// </summary>
        public long Version { get; set; }
        /// <summary>
        /// DownloadDate and PublishDate are not nullable, so an unset value reads as
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime DownloadDate { get; set; }
        public DateTime PublishDate { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// LastAccessPosition and LastAccess are nullable, so an absent value stays separate from
        /// position 0 or a default date.
        /// </summary>
        public long? LastAccessPosition { get; set; }
        public DateTime? LastAccess { get; set; }
        public int AccessCount { get; set; }
        public string Description { get; set; }
        public string IssueName { get; set; }
        public bool IsTrashed { get; set; }
        public DateTime? LastTrashedChanged { get; set; }
        public int Progress { get; set; }
        /// <summary>
        /// TimeSpentSeconds is an int while TotalTimeSpentSeconds is a long, so the total can hold
        /// values past int.MaxValue (2,147,483,647).
        /// </summary>
        public int TimeSpentSeconds { get; set; }
        public long TotalTimeSpentSeconds { get; set; }
        public int TotalAccessCount { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public bool IsSample { get; set; }
        /// <summary>
        /// When ContentType is unset, it holds the enum's zero value.
        /// </summary>
        public ContentType ContentType { get; set; }
        public long AvailableVersion { get; set; }
        public bool IsUnlimited { get; set; }
        public string SerializedRegions { get; set; }
        public DateTime? LastMetaDataSync { get; set; }
        public bool IsRevoked { set { _isRevoked = value; } }
        public DateTime? LastPositionModified { get; set; }
        public DateTime? FirstDownloadDate { set { _firstDownloadDate = value; } }
        public long? LastLocalPosition { get; set; }
        public string CoverUrl { get; set; }
        /// <summary>
        /// Rating is nullable, so "no rating" differs from a rating of 0.
        /// </summary>
        public int? Rating { get; set; }
        public long? RatingTimeSinceEdit { get; set; }
        public DateTime? LastRatingSync { get; set; }
        public string AudioVoiceName { get; set; }
        public long AudioDuration { get; set; }
        public bool IsTts { get; set; }
        /// <summary>
        /// LinkedEbookId is null when no ebook id is stored.
        /// </summary>
        public long? LinkedEbookId { get; set; }
        public string MappingFilePath { set { _mappingFilePath = value; } }
        public int TotalRalmetraPages { get; set; }
        public bool HasLinkedAudio { get; set; }
        public bool SyncedAudioIsTts { get; set; }
        public string SyncedAudioVoiceName { get; set; }
        public long SyncedAudioDuration { get; set; }
        public long? LinkedAudiobookId { set { _linkedAudiobookId = value; } }
        /// <summary>
        /// Nullable, so an unset mode is null rather than the enum's zero member.
        /// </summary>
        public PresentationMode? PresentationMode { get; set; }
        public bool WasRatingDialogShown { get; set; }
    }
}
