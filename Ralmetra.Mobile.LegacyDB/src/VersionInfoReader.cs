/*
 * Loads downloaded book versions from the Version table into a list of version DTOs, one for each
 * row whose id_document is positive. Read selects all columns with that filter and maps column
 * names to ordinals. It then fills one large object initializer per row, covering file and
 * download data, reading progress, rating, audio and linked-book fields. The list is complete
 * before the command and reader are disposed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.LegacyDB.Models.Publications;
using Mono.Data.Sqlite;

namespace Ralmetra.Mobile.LegacyDB
{
    /// <summary>
    /// Reads downloaded book versions together with their reading progress, rating and audio links.
    /// </summary>
    public class VersionInfoReader : BaseLegacyDbReader<IEnumerable<VersionInfoDto>>
    {
        /// <summary>
        /// This name is interpolated into the select text, so it must equal the table's name in the
        /// old database exactly.
        /// </summary>
        public override string TableName => "Version";

        /// <summary>
        /// The where clause names id_document directly, unlike the per-field lookups below. A table
        /// without that column therefore makes the query itself fail instead of skipping the field.
        /// </summary>
        protected override IEnumerable<VersionInfoDto> Read(SqliteConnection connection)
        {
            var versions = new List<VersionInfoDto>();

            // Rows whose id_document is zero or negative are left out by the query and never reach
            // the result.
            using (var command = new SqliteCommand($"select * from {TableName} where id_document > 0", connection))
            using (var reader = command.ExecuteReader())
            {
                // Maps column names to ordinals once per query, so columns missing from an older
                // schema can be skipped.
                var columns = new ReadOnlyDictionary<string, int>(Enumerable.Range(0, reader.FieldCount).ToDictionary(reader.GetName));
                // Every row read here already has an id_document above zero, so the value copied
                // into RemoteId is positive for every result. A row with id_document 0, for
                // example, never reaches this loop.
                while (reader.Read())
                {
                    // content_type is read as an int and cast to ContentType, and an enum cast
                    // keeps any number, even one with no named member. Several columns feed
                    // differently named properties, such as last_position_sync into
                    // LastMetaDataSync, synced_audio_is_artificial into SyncedAudioIsTts,
                    // user_rating_edited into RatingTimeSinceEdit, and audio_map_file into
                    // MappingFilePath. A rename must keep both sides in step. Only
                    // presentation_mode and rating_dialog_shown pass an explicit default,
                    // FollowAlongText and false respectively.
                    var version = new VersionInfoDto
                    {
                        Id = reader.GetValueIfColumnExists<long>(columns, "id"),
                        RemoteId = reader.GetValueIfColumnExists<long>(columns, "id_document"),
                        DocumentSize = reader.GetValueIfColumnExists<long>(columns, "size"),
                        Version = reader.GetValueIfColumnExists<long>(columns, "version_number"),
                        DownloadDate = reader.GetValueIfColumnExists<System.DateTime>(columns, "download_date"),
                        PublishDate = reader.GetValueIfColumnExists<System.DateTime>(columns, "publish_date"),
                        FileName = reader.GetValueIfColumnExists<string>(columns, "file_name"),
                        LastAccessPosition = reader.GetValueOrNullIfColumnExists<long>(columns, "last_access_pos"),
                        LastAccess = reader.GetValueOrNullIfColumnExists<System.DateTime>(columns, "last_access_time"),
                        AccessCount = reader.GetValueIfColumnExists<int>(columns, "access_count"),
                        Description = reader.GetValueIfColumnExists<string>(columns, "description"),
                        IssueName = reader.GetValueIfColumnExists<string>(columns, "issue_name"),
                        IsTrashed = reader.GetValueIfColumnExists<bool>(columns, "is_trashed"),
                        LastTrashedChanged = reader.GetValueOrNullIfColumnExists<System.DateTime>(columns, "last_trash_change"),
                        Progress = reader.GetValueIfColumnExists<int>(columns, "progress"),
                        TimeSpentSeconds = reader.GetValueIfColumnExists<int>(columns, "time_spent"),
                        TotalTimeSpentSeconds = reader.GetValueIfColumnExists<long>(columns, "total_time_spent"),
                        TotalAccessCount = reader.GetValueIfColumnExists<int>(columns, "total_access_count"),
                        StartDate = reader.GetValueOrNullIfColumnExists<System.DateTime>(columns, "start_date"),
                        EndDate = reader.GetValueOrNullIfColumnExists<System.DateTime>(columns, "end_date"),
                        IsSample = reader.GetValueIfColumnExists<bool>(columns, "is_sample"),
                        ContentType = (ContentType)reader.GetValueIfColumnExists<int>(columns, "content_type"),
                        AvailableVersion = reader.GetValueIfColumnExists<long>(columns, "available_version"),
                        IsUnlimited = reader.GetValueIfColumnExists<bool>(columns, "is_unlimited"),
                        SerializedRegions = reader.GetValueIfColumnExists<string>(columns, "read_range"),
                        LastMetaDataSync = reader.GetValueOrNullIfColumnExists<System.DateTime>(columns, "last_position_sync"),
                        IsRevoked = reader.GetValueIfColumnExists<bool>(columns, "is_revoked"),
                        LastPositionModified = reader.GetValueOrNullIfColumnExists<System.DateTime>(columns, "last_position_modified"),
                        FirstDownloadDate = reader.GetValueOrNullIfColumnExists<System.DateTime>(columns, "first_download_date"),
                        LastLocalPosition = reader.GetValueOrNullIfColumnExists<long>(columns, "last_local_pos"),
                        CoverUrl = reader.GetValueIfColumnExists<string>(columns, "cover_url"),

                        Rating = reader.GetValueOrNullIfColumnExists<int>(columns, "user_rating"),
                        RatingTimeSinceEdit = reader.GetValueOrNullIfColumnExists<long>(columns, "user_rating_edited"),
                        LastRatingSync = reader.GetValueOrNullIfColumnExists<System.DateTime>(columns, "last_rating_sync"),
                        
                        AudioVoiceName = reader.GetValueIfColumnExists<string>(columns, "audio_voice"),
                        AudioDuration = reader.GetValueIfColumnExists<long>(columns, "audio_duration"),
                        IsTts = reader.GetValueIfColumnExists<bool>(columns, "audio_is_tts"),
                        MappingFilePath = reader.GetValueIfColumnExists<string>(columns, "audio_map_file"),
                        TotalRalmetraPages = reader.GetValueIfColumnExists<int>(columns, "total_ralmetra_pages"),
                        HasLinkedAudio = reader.GetValueIfColumnExists<bool>(columns, "has_linked_audio"),
                        SyncedAudioIsTts = reader.GetValueIfColumnExists<bool>(columns, "synced_audio_is_artificial"),
                        SyncedAudioVoiceName = reader.GetValueIfColumnExists<string>(columns, "synced_audio_voice_name"),
                        SyncedAudioDuration = reader.GetValueIfColumnExists<long>(columns, "synced_audio_duration"),

                        LinkedEbookId = reader.GetValueOrNullIfColumnExists<long>(columns, "linked_ebook_ver_id"),
                        LinkedAudiobookId = reader.GetValueOrNullIfColumnExists<long>(columns, "linked_audiobook_ver_id"),
                        PresentationMode = reader.GetValueOrNullIfColumnExists<PresentationMode>(columns, "presentation_mode", PresentationMode.FollowAlongText),
                        WasRatingDialogShown = reader.GetValueIfColumnExists<bool>(columns, "rating_dialog_shown", false)
                    };

                    // Rows are added in the order SQLite returns them, because the query has no
                    // order by clause. No check is made that a linked ebook or audiobook id
                    // matches another row in the list.
                    versions.Add(version);
                }
            }

            // The list is built fresh on every call to Read and nothing is cached, so each call
            // queries the table again.
            return versions;
        }
    }
}
