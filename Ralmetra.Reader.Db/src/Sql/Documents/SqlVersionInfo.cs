/*
 * Maps one row of the SQLite Version table to a VersionInfo object and writes changes back. The
 * reader constructor loads only the columns named by a Retrieval bit mask, then resets the mask.
 * From then on, each property setter ORs its bit into retrievedFields, so the mask works as a set
 * of changed columns. save passes persistChanges to DocumentCache, and persistChanges turns the
 * marked bits into one parameterised statement: an INSERT that returns last_insert_rowid() for new
 * objects, or an UPDATE keyed by id. The owning document, linked versions and the DRM key are
 * looked up lazily on first read. Content operations go through a per-instance
 * CachedContentMapping that receives the matching SQL as a callback.
 */
using Ralmetra.Core.Utils.Encryption;
using Ralmetra.Mobile.AudioPlayer.Playback;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Reader.Db.Cache;
using Ralmetra.Reader.Db.Documents;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Text;
using IoC=Ralmetra.Mobile.IoC.IoCContainer;
using System.IO;

namespace Ralmetra.Reader.Db.Sql.Documents
{
	/// <summary>Wersja dokumentu - SQL</summary>
	public class SqlVersionInfo : VersionInfo
	{
		private string Tag => GetType().ToString();

		/// <summary>
		/// Starts an object that has no row yet. isNew makes the first save an INSERT. With the
		/// empty mask, only properties assigned afterwards become columns, plus total_words_count
		/// and read_range, which persistChanges writes for every new row.
		/// </summary>
		internal SqlVersionInfo()
		{
			isNew = true;
			retrievedFields = Retrieval.NONE;
		}

		/// <summary>
		/// Loads one result row. retrieval chooses which columns are read, and each chosen column
		/// is read by name, so the query must return every flagged column. It must also return
		/// total_words_count, which is read whatever the mask says. isNew keeps its default false,
		/// so a later save issues an UPDATE.
		/// </summary>
		internal SqlVersionInfo(System.Data.IDataReader reader, Retrieval retrieval)
		{
			// Set first because every isRetrieved check below reads this mask.
			retrievedFields = retrieval;

            if (isRetrieved(Retrieval.ID))
            {
                id = SqlDatabase.getValue<long>(reader, "id");
            }
            if (isRetrieved(Retrieval.DOCUMENT_ID))
            {
                documentId = SqlDatabase.getValue<long>(reader, "id_document");
            }
            if (isRetrieved(Retrieval.SIZE))
            {
                docSize = SqlDatabase.getValue<long>(reader, "size");
            }
            if (isRetrieved(Retrieval.VERSION))
            {
                version = SqlDatabase.getValue<long>(reader, "version_number");
            }
            if (isRetrieved(Retrieval.DOWNLOAD_DATE))
            {
                downloadDate = SqlDatabase.getValue<DateTime>(reader, "download_date");
            }
            if (isRetrieved(Retrieval.PUBLISH_DATE))
            {
                publishDate = SqlDatabase.getValue<DateTime>(reader, "publish_date");
            }
            if (isRetrieved(Retrieval.FILE_NAME))
            {
                fileName = SqlDatabase.getValue<string>(reader, "file_name");
            }
            if (isRetrieved(Retrieval.LAST_POSITION))
            {
                // Any exception while reading last_access_pos is swallowed. lastPos then stays
                // null and the rest of the row still loads.
                try
                {
                    lastPos = SqlDatabase.getValueNullable<long>(reader, "last_access_pos");
                }
#pragma warning disable CS0168 // Variable is declared but never used
                catch (Exception ex) { }
#pragma warning restore CS0168 // Variable is declared but never used
            }
            if (isRetrieved(Retrieval.LAST_ACCESS))
            {
                lastAccess = SqlDatabase.getValueNullable<DateTime>(reader, "last_access_time");
            }
            if (isRetrieved(Retrieval.ACCESS_COUNT))
            {
                base.AccessCount = SqlDatabase.getValue<int>(reader, "access_count");
            }
            if (isRetrieved(Retrieval.USER_RATING))
            {
                rating = SqlDatabase.getValueNullable<int>(reader, "user_rating");
            }
            if (isRetrieved(Retrieval.ISSUE_NAME))
            {
                // issue_name is read through the indexer, and a DBNull value becomes null instead
                // of failing the string cast; description below is handled the same way.
                issName = reader["issue_name"] != null && !reader["issue_name"].Equals(DBNull.Value) ? (string)reader["issue_name"] : null;
            }
            if (isRetrieved(Retrieval.IS_TRASHED))
            {
                trashed = SqlDatabase.getValue<bool>(reader, "is_trashed");
            }
            if (isRetrieved(Retrieval.DESCRIPTION))
            {
                desc = reader["description"] != null && !reader["description"].Equals(DBNull.Value) ? (string)reader["description"] : null;
            }
            if (isRetrieved(Retrieval.AUTHOR))
            {
                docAuthor = SqlDatabase.getValue<string>(reader, "author");
            }
            if (isRetrieved(Retrieval.ID_CATEGORY))
            {
                // id_category is read as a non-null long into the nullable docCategory. Rows
                // loaded with ID_CATEGORY therefore never take the fallback lookups in
                // DocumentCategory.
                docCategory = SqlDatabase.getValue<long>(reader, "id_category");
            }
            if (isRetrieved(Retrieval.TITLE))
            {
                docName = SqlDatabase.getValue<string>(reader, "name");
            }
            if (isRetrieved(Retrieval.PROGRESS))
            {
                progress = SqlDatabase.getValue<int>(reader, "progress");
            }
            if (isRetrieved(Retrieval.TIME_SPENT))
            {
                timeSpent = SqlDatabase.getValue<long>(reader, "time_spent");
            }
            if (isRetrieved(Retrieval.TOTAL_TIME_SPENT))
            {
                totalTimeSpent = SqlDatabase.getValue<long>(reader, "total_time_spent");
            }
            if (isRetrieved(Retrieval.TOTAL_ACCESS_COUNT))
            {
                totalAccessCount = SqlDatabase.getValue<long>(reader, "total_access_count");
            }
            // Read unconditionally, independent of the mask; persistChanges likewise writes this
            // column on every save.
            totalWordsCount = SqlDatabase.getValue<long>(reader, "total_words_count");
            if (isRetrieved(Retrieval.START_DATE))
            {
                startDate = SqlDatabase.getValueNullable<DateTime>(reader, "start_date");
            }
            if (isRetrieved(Retrieval.END_DATE))
            {
                endDate = SqlDatabase.getValueNullable<DateTime>(reader, "end_date");
            }
            if (isRetrieved(Retrieval.RATING_EDITED))
            {
                ratingEdited = SqlDatabase.getValueNullable<long>(reader, "user_rating_edited");
            }
            if (isRetrieved(Retrieval.INDEX))
            {
                isIndexed = SqlDatabase.getValue<bool>(reader, "is_indexed");
            }
            if (isRetrieved(Retrieval.IS_SAMPLE))
            {
                isSample = SqlDatabase.getValue<bool>(reader, "is_sample");
            }
            if (isRetrieved(Retrieval.CONTENT_TYPE))
            {
                // The stored integer is cast straight to ContentType, and it is not checked to be
                // a defined member.
                ContentType = (ContentType)SqlDatabase.getValue<int>(reader, "content_type");
            }
            if (isRetrieved(Retrieval.AVAILABLE_VERSION))
            {
                AvailableVersion = SqlDatabase.getValue<long>(reader, "available_version");
            }
            if (isRetrieved(Retrieval.SELECTED_CONTENT_TYPE))
            {
                selectedType = (ContentType)SqlDatabase.getValue<int>(reader, "selected_content_type");
            }
            if (isRetrieved(Retrieval.IS_HYBRID))
            {
                isHybrid = SqlDatabase.getValue<bool>(reader, "is_hybrid");
            }
            if (isRetrieved(Retrieval.IS_UNLIMITED))
            {
                isUnlimited = SqlDatabase.getValue<bool>(reader, "is_unlimited");
            }
            if (isRetrieved(Retrieval.REGION_DATA))
            {
                // Stored read_range text, exposed through SerializedRegions. persistChanges
                // replaces it with the newly serialized value whenever it writes that column.
                serializedRegions = SqlDatabase.getValue<string>(reader, "read_range");
            }
            if (isRetrieved(Retrieval.RALMETRA_PAGES))
            {
                totalLmgPages = SqlDatabase.getValueNullable<int>(reader, "total_ralmetra_pages");
            }
            if (isRetrieved(Retrieval.LAST_SYNC_DATES))
            {
                // Both sync timestamps share LAST_SYNC_DATES, so they are loaded and saved
                // together.
                lastRatingSync = SqlDatabase.getValueNullable<DateTime>(reader, "last_rating_sync");
                lastMetaSync = SqlDatabase.getValueNullable<DateTime>(reader, "last_position_sync");
            }
            if (isRetrieved(Retrieval.PRESENTATION_MODE))
            {
                // Only an exact match with the integer value of Grid yields Grid. NULL or any
                // other stored number loads as PageFlow, for example an unknown value such as 7.
                int? dbValue = SqlDatabase.getValueNullable<int>(reader, "presentation_mode");
                _presentationMode = Ralmetra.Mobile.Common.Publication.PresentationMode.PageFlow;
                if (dbValue.HasValue)
                {
                    if (dbValue == (int)Ralmetra.Mobile.Common.Publication.PresentationMode.Grid)
                    {
                        _presentationMode = Ralmetra.Mobile.Common.Publication.PresentationMode.Grid;
                    }
                }
            }
            if (isRetrieved(Retrieval.AUDIO_DATA))
            {
                // audio_duration holds whole milliseconds; for example, 90000 loads as a TimeSpan
                // of 00:01:30.
                audioDuration = TimeSpan.FromMilliseconds(SqlDatabase.getValue<long>(reader, "audio_duration"));
                audioVoiceName = SqlDatabase.getValue<string>(reader, "audio_voice");
                isArtificialVoice = SqlDatabase.getValue<bool>(reader, "audio_is_tts");
                linkedEbookVersionId = SqlDatabase.getValueNullable<long>(reader, "linked_ebook_ver_id");
                hasAudioSynchronized = SqlDatabase.getValue<bool>(reader, "has_linked_audio");
                mappingFilePath = SqlDatabase.getValue<string>(reader, "audio_map_file");
            }
            if (isRetrieved(Retrieval.LINKED_AUDIO))
            {
                _linkedAudiobookVersionId = SqlDatabase.getValueNullable<long>(reader, "linked_audiobook_ver_id");
            }
            if (isRetrieved(Retrieval.SYNC_AUDIO_DATA))
            {
                // Same millisecond encoding as audio_duration, applied to the synced-audio
                // duration.
                syncedAudioDuration = TimeSpan.FromMilliseconds(SqlDatabase.getValue<long>(reader, "synced_audio_duration"));
                syncedAudioVoiceName = SqlDatabase.getValue<string>(reader, "synced_audio_voice_name");
                syncedIsArtificialVoice = SqlDatabase.getValue<bool>(reader, "synced_audio_is_artificial");
            }
            if (isRetrieved(Retrieval.LAST_POSITION_MODIFIED))
            {
                _lastPositionModified = SqlDatabase.getValueNullable<DateTime>(reader, "last_position_modified");
            }
            if (isRetrieved(Retrieval.FIRST_DOWNLOAD_DATE))
            {
                _firstDownloadDate = SqlDatabase.getValueNullable<DateTime>(reader, "first_download_date");
            }
            if (isRetrieved(Retrieval.IS_REVOKED))
            {
                isRevoked = SqlDatabase.getValue<bool>(reader, "is_revoked");
            }
            if (isRetrieved(Retrieval.LAST_LOCAL_POSITION))
            {
                // As with last_access_pos, any read failure here is swallowed and lastLocalPos
                // stays null.
                try
                {
                    lastLocalPos = SqlDatabase.getValueNullable<long>(reader, "last_local_pos");
                }
#pragma warning disable CS0168 // Variable is declared but never used
                catch (Exception ex) { }
#pragma warning restore CS0168 // Variable is declared but never used
            }
            if (isRetrieved(Retrieval.TRASH_TS))
            {
                lastTrashChange = SqlDatabase.getValueNullable<DateTime>(reader, "last_trash_change");
            }
            if (isRetrieved(Retrieval.RATING_DIALOG_SHOWN))
            {
                _ratingDialogShown = SqlDatabase.getValue<bool>(reader, "rating_dialog_shown");
            }
            if (isRetrieved(Retrieval.LAST_MODIFICATION_DATE))
            {
                _lastModificationDate = SqlDatabase.getValueNullable<DateTime>(reader, "last_modification_date");
            }
            if (isRetrieved(Retrieval.COVER_URL))
            {
                coverUrl = SqlDatabase.getValue<string>(reader, "cover_url");
            }

            // Resets the mask now that loading is done, so from here on it marks only columns
            // changed by setters. This also clears bits that property setters used during loading
            // had added, such as ContentType and AvailableVersion. REGION_DATA alone is kept when
            // the regions were loaded.
            if (isRetrieved(Retrieval.REGION_DATA))
            {
                retrievedFields = Retrieval.REGION_DATA;
            }
            else
            {
                retrievedFields = Retrieval.NONE;
            }
        }

        /// <summary>Sprawdza, czy wartość została pobrana</summary>
        private bool isRetrieved(Retrieval field)
        {
            // True when any bit of field is set in the mask, so a combined mask asks whether at
            // least one of its fields is marked.
            return ((retrievedFields & field) != 0);
        }

		/// <summary>
		/// Passes persistChanges and the current isNew to DocumentCache.updateOrInsertVersion,
		/// which decides whether and when the delegate runs.
		/// </summary>
		public override void save()
		{
			DocumentCache.updateOrInsertVersion(this, persistChanges, isNew);
		}

		/// <summary>
		/// Builds one statement from the marked fields. A new row gets INSERT INTO Version (col, …)
		/// VALUES(:col, …); SELECT last_insert_rowid(); an existing row gets UPDATE Version SET col
		/// = :col, … WHERE id = :id. Example: an existing version with only PROGRESS marked and
		/// unchanged regions yields UPDATE Version SET progress = :progress, total_words_count =
		/// :total_words_count WHERE id = :id. The mask is not cleared afterwards, so a later save
		/// writes the same columns again.
		/// </summary>
		private void persistChanges()
		{
			Stopwatch sw = Stopwatch.StartNew();

			try
			{
				using (var command = SqlDocDb.Instance.getCommand(true))
				{
					StringBuilder s = new StringBuilder();
					if (isNew)
					{
						s.Append("INSERT INTO Version (");
					}
					else
					{
						s.Append("UPDATE Version SET ");
					}


					// Collects the placeholder names (":column") in column order. For INSERT this
					// list becomes the VALUES list.
					List<string> paramList = new List<string>();

					if (isRetrieved(Retrieval.DOCUMENT_ID))
					{
                        addSaveParam<long>(command, s, paramList, "id_document", documentId, isNew);
					}
					if (isRetrieved(Retrieval.SIZE))
					{
                        addSaveParam<long>(command, s, paramList, "size", DocumentSize, isNew);
					}
					if (isRetrieved(Retrieval.VERSION))
					{
                        addSaveParam<long>(command, s, paramList, "version_number", Version, isNew);
					}
					if (isRetrieved(Retrieval.DOWNLOAD_DATE))
					{
                        addSaveParam<DateTime>(command, s, paramList, "download_date", DownloadDate, isNew);
					}
					if (isRetrieved(Retrieval.PUBLISH_DATE))
					{
                        addSaveParam<DateTime>(command, s, paramList, "publish_date", PublishDate, isNew);
					}
					if (isRetrieved(Retrieval.FILE_NAME))
					{
                        addSaveParam<string>(command, s, paramList, "file_name", FileName, isNew);
					}
					if (isRetrieved(Retrieval.LAST_POSITION))
					{
                        addSaveParam(command, s, paramList, "last_access_pos", LastAccessPosition, isNew);
					}
					if (isRetrieved(Retrieval.LAST_LOCAL_POSITION))
					{
                        addSaveParam(command, s, paramList, "last_local_pos", LastLocalPosition, isNew);
					}
					if (isRetrieved(Retrieval.LAST_ACCESS))
					{
                        addSaveParam(command, s, paramList, "last_access_time", LastAccess, isNew);
					}
					if (isRetrieved(Retrieval.ACCESS_COUNT))
					{
                        addSaveParam(command, s, paramList, "access_count", (long?)AccessCount, isNew);
					}
					if (isRetrieved(Retrieval.USER_RATING))
					{
                        addSaveParam(command, s, paramList, "user_rating", (long?)UserRating, isNew);
					}
					if (isRetrieved(Retrieval.ISSUE_NAME))
					{
						addSaveParam(command, s, paramList, "issue_name", IssueName, isNew);
					}
					if (isRetrieved(Retrieval.IS_TRASHED))
					{
						addSaveParam(command, s, paramList, "is_trashed", IsTrashed, isNew);
					}
					if (isRetrieved(Retrieval.DESCRIPTION))
					{
						addSaveParam(command, s, paramList, "description", Description, isNew);
					}
					if (isRetrieved(Retrieval.PROGRESS))
					{
						addSaveParam(command, s, paramList, "progress", Progress, isNew);
					}
					if (isRetrieved(Retrieval.TIME_SPENT))
					{
						addSaveParam(command, s, paramList, "time_spent", TimeSpent, isNew);
					}
					if (isRetrieved(Retrieval.TOTAL_TIME_SPENT))
					{
						addSaveParam(command, s, paramList, "total_time_spent", TotalTimeSpent, isNew);
					}
					if (isRetrieved(Retrieval.TOTAL_ACCESS_COUNT))
					{
						addSaveParam(command, s, paramList, "total_access_count", TotalAccessCount, isNew);
					}
					// Written on every save without a mask check. The TotaWordsCount setter marks
					// no bit, so this call is what persists it.
					addSaveParam(command, s, paramList, "total_words_count", totalWordsCount, isNew);
					if (isRetrieved(Retrieval.START_DATE))
					{
						addSaveParam(command, s, paramList, "start_date", StartDate, isNew);
					}
					if (isRetrieved(Retrieval.END_DATE))
					{
						addSaveParam(command, s, paramList, "end_date", EndDate, isNew);
					}
					if (isRetrieved(Retrieval.RATING_EDITED))
					{
						addSaveParam(command, s, paramList, "user_rating_edited", UserRatingEdited, isNew);
					}
					if (isRetrieved(Retrieval.INDEX))
					{
						addSaveParam(command, s, paramList, "is_indexed", IsIndexed, isNew);
					}
					if (isRetrieved(Retrieval.IS_SAMPLE))
					{
						addSaveParam(command, s, paramList, "is_sample", IsSample, isNew);
					}
					if (isRetrieved(Retrieval.AVAILABLE_VERSION))
					{
						addSaveParam(command, s, paramList, "available_version", AvailableVersion, isNew);
					}
					if (isRetrieved(Retrieval.SELECTED_CONTENT_TYPE))
					{
						// Enums are written as their integer values, matching the casts in the
						// reader constructor.
						addSaveParam(command, s, paramList, "selected_content_type", (int)selectedType, isNew);
					}
					if (isRetrieved(Retrieval.CONTENT_TYPE))
					{
						addSaveParam(command, s, paramList, "content_type", (int)ContentType, isNew);
					}
					if (isRetrieved(Retrieval.IS_HYBRID))
					{
						addSaveParam(command, s, paramList, "is_hybrid", IsHybrid, isNew);
					}
					if (isRetrieved(Retrieval.IS_UNLIMITED))
					{
						addSaveParam(command, s, paramList, "is_unlimited", IsUnlimited, isNew);
					}
					if (isRetrieved(Retrieval.RALMETRA_PAGES))
					{
						addSaveParam(command, s, paramList, "total_ralmetra_pages", totalLmgPages, isNew);
					}
					// Supplies the serialized regions and whether they changed. read_range is
					// written for every insert and otherwise only when modified; the REGION_DATA
					// bit is not consulted here.
					var updateResult = CheckRegionDataWasUpdated();
					if (isNew || updateResult.IsModified)
					{
						addSaveParam(command, s, paramList, "read_range", updateResult.Serialized, isNew);
						// Newly read words are added to NewWordsToReport only for unlimited
						// versions and only when the regions changed. An insert with unchanged
						// regions adds nothing.
						if (updateResult.IsModified && IsUnlimited)
						{
							Config.Instance.NewWordsToReport += updateResult.NewWords;
						}
						// Becomes the stored value before the statement runs, so SerializedRegions
						// already reflects what is being written.
						serializedRegions = updateResult.Serialized;
					}
					if (isRetrieved(Retrieval.LAST_SYNC_DATES))
					{
						addSaveParam(command, s, paramList, "last_rating_sync", lastRatingSync, isNew);
						addSaveParam(command, s, paramList, "last_position_sync", lastMetaSync, isNew);
					}
					if (isRetrieved(Retrieval.PRESENTATION_MODE))
					{
						// Grid is written as 1 and everything else, including null, as 0. Reading
						// compares against the integer value of PresentationMode.Grid, so the
						// round trip holds only while that value is 1. A null mode saved here
						// loads back as PageFlow.
						int dbValue = 0;
						if (_presentationMode.HasValue)
						{
							if (_presentationMode == Ralmetra.Mobile.Common.Publication.PresentationMode.Grid)
							{
								dbValue = 1;
							}
						}
						addSaveParam(command, s, paramList, "presentation_mode", dbValue, isNew);
					}
					if (isRetrieved(Retrieval.AUDIO_DATA))
					{
						// The cast truncates fractional milliseconds; for example, 1500.7 ms is
						// stored as 1500.
						addSaveParam(command, s, paramList, "audio_duration", (long)AudioDuration.TotalMilliseconds, isNew);
						addSaveParam(command, s, paramList, "audio_voice", AudioVoiceName, isNew);
						addSaveParam(command, s, paramList, "audio_is_tts", IsArtificialVoice, isNew);
						addSaveParam(command, s, paramList, "linked_ebook_ver_id", LinkedEbookVersionId, isNew);
						addSaveParam(command, s, paramList, "has_linked_audio", HasAudioSynchronized, isNew);
                        addSaveParam(command, s, paramList, "audio_map_file", MappingFilePath, isNew);
					}
					if (isRetrieved(Retrieval.LINKED_AUDIO))
					{
						addSaveParam(command, s, paramList, "linked_audiobook_ver_id", LinkedAudiobookVersionId, isNew);
					}
					if (isRetrieved(Retrieval.SYNC_AUDIO_DATA))
					{
						addSaveParam(command, s, paramList, "synced_audio_duration", (long)SyncedAudioDuration.TotalMilliseconds, isNew);
						addSaveParam(command, s, paramList, "synced_audio_voice_name", SyncedAudioVoiceName, isNew);
						addSaveParam(command, s, paramList, "synced_audio_is_artificial", SyncedAudioIsArtificial, isNew);
					}
					if (isRetrieved(Retrieval.LAST_POSITION_MODIFIED))
					{
						addSaveParam(command, s, paramList, "last_position_modified", LastPositionModified, isNew);
					}
					if (isRetrieved(Retrieval.FIRST_DOWNLOAD_DATE))
					{
						addSaveParam(command, s, paramList, "first_download_date", FirstDownloadDate, isNew);
					}
					if (isRetrieved(Retrieval.TRASH_TS))
					{
						addSaveParam(command, s, paramList, "last_trash_change", lastTrashChange, isNew);
					}
					if (isRetrieved(Retrieval.IS_REVOKED))
					{
						addSaveParam(command, s, paramList, "is_revoked", isRevoked, isNew);
					}
					if (isRetrieved(Retrieval.COVER_URL))
					{
						addSaveParam(command, s, paramList, "cover_url", CoverUrl, isNew);
					}
					if (isRetrieved(Retrieval.RATING_DIALOG_SHOWN))
					{
						addSaveParam(command, s, paramList, "rating_dialog_shown", RatingDialogShown, isNew);
					}
					if (isRetrieved(Retrieval.LAST_MODIFICATION_DATE))
					{
						addSaveParam(command, s, paramList, "last_modification_date", LastModificationDate, isNew);
					}

					if (paramList.Count == 0)
					{
						Ralmetra.Core.Utils.Diag.Log.Verbose(this, "nothing changed in ver id = {0}",Id);
						return;
					}

					// Drops the trailing ", " left by the last addSaveParam call, for example
					// turning "progress = :progress, " into "progress = :progress".
					s.Remove(s.Length - 2, 2);

					if (isNew)
					{
						// Builds the VALUES list from the same placeholders in the same order as
						// the column names. The trailing SELECT last_insert_rowid() makes
						// ExecuteScalar return the new row's id.
						s.Append(") VALUES(");
						foreach (string str in paramList)
						{
							s.AppendFormat("{0}, ", str);
						}
						s.Remove(s.Length - 2, 2);
						s.Append("); SELECT last_insert_rowid();");
					}
					else
					{
						// Updates target the row by the current Id, bound as an extra :id
						// parameter after the SET parameters.
						s.Append(" WHERE id = :id");

						(command.Parameters as System.Collections.IList).Add(
							SqlDocDb.Instance.getParameter(":id", Id)
							);
						paramList.Add(":id");
					}

					command.CommandText = s.ToString();

					if (isNew)
					{
						object val;

						// Returns the result of the trailing SELECT. A zero id, or a value that
						// fails conversion, leaves isNew true, and updateIdFromDb below then looks
						// the id up.
						val = command.ExecuteScalar();

						try
						{
							long ID = SqlDatabase.getValue<long>(val);

							if (ID != 0)
							{
								// Assigning through the Id property also marks Retrieval.ID.
								// Clearing isNew makes later saves UPDATEs.
								Id = ID;
								isNew = false;
							}
						}
						catch (Exception) { }
					}
					else
					{
						command.ExecuteNonQuery();
					}
					(command.Parameters as System.Collections.IList).Clear();
					// Parameters were cleared just above so the same command can carry only :doc
					// and :ver. The call does nothing after an UPDATE, or when the insert already
					// yielded an id.
					updateIdFromDb(command);
				}
			}
			finally
			{
				sw.Stop();
			}
		}

		/// <summary>
		/// Appends one column to the statement text and binds its value under ":" + name. INSERT
		/// adds "name, " and UPDATE adds "name = :name, ". For example, "size" on an update adds
		/// "size = :size, " and a :size parameter. Every call leaves a trailing ", " that
		/// persistChanges trims after the last column.
		/// </summary>
		private void addSaveParam<T>(IDbCommand command, StringBuilder sb, List<string> paramList, string name, T value, bool isNew)
		{
			if (isNew)
			{
				sb.AppendFormat("{0}, ", name);
			}
			else
			{
				sb.AppendFormat("{0} = :{0}, ", name);
			}
			command.Parameters.Add(SqlDocDb.Instance.getParameter(":" + name, value));
			paramList.Add(":" + name);
		}

		/// <summary>
		/// Casts the long Id to int, so only the low 32 bits count. An unsaved object with Id 0
		/// hashes to 0.
		/// </summary>
		public override int GetHashCode()
		{
			return (int)Id;
		}

		/// <summary>
		/// Two versions are equal when their Ids match, or when they belong to the same document
		/// with the same version number. The second test runs only if the Ids differ, and it reads
		/// Document on both objects, which can trigger a DocumentInfo.getById lookup.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null || !(obj is SqlVersionInfo))
			{
				return false;
			}

			SqlVersionInfo ver = (SqlVersionInfo)obj;

			return ((ver.Id == Id) || ((ver.Document.Id == Document.Id) && (ver.Version == Version)));
		}

		/// <summary>
		/// Used after an insert whose returned id was not usable. It overwrites the command text
		/// and looks the id up by id_document and version_number, taking the first row's id. The
		/// command's parameters must already be cleared.
		/// </summary>
		internal void updateIdFromDb(System.Data.IDbCommand comm)
		{
			// id
			if (isNew)
			{
				comm.CommandText =
					"SELECT id FROM Version where id_document = :doc AND version_number = :ver";
				(comm.Parameters as System.Collections.IList).Add(
					SqlDocDb.Instance.getParameter(":doc", DocumentId));
				(comm.Parameters as System.Collections.IList).Add(
					SqlDocDb.Instance.getParameter(":ver", Version));

				Id = SqlDatabase.getValue<long>(comm.ExecuteScalar());

				isNew = false;
			}
		}

        /// <summary>
        /// Per-instance cache of this version's Content rows. Every call passes Id, and the SQL for
        /// clearing, deleting and the download flags is handed over as callbacks.
        /// </summary>
        private readonly CachedContentMapping contentMapping = new CachedContentMapping();

		public override ContentInfo CreateContent()
		{
			// Creates a SqlContentInfo tied to this version; it is not added to contentMapping
			// here.
			return new SqlContentInfo(this);
		}

		/// <summary>
		/// All content lookups go through contentMapping keyed by Id, so they depend on Id being
		/// set; a new, unsaved version still has Id 0.
		/// </summary>
		public override List<ContentInfo> GetContent()
		{
			return contentMapping.GetContent(Id);
		}

		public override List<ContentInfo> GetContent(ContentType type)
		{
			return contentMapping.GetContent(Id, type);
		}

		public override ContentInfo GetContentByOrder(int order)
		{
			return contentMapping.GetContentByOrder(order, Id);
		}

		public override ContentInfo GetContentByFilename(string name)
		{
			return contentMapping.GetContentByFilename(name, Id);
		}

		public override void ClearContent()
		{
			// The cache receives clearContentPersist as the action that deletes every Content row
			// of this version.
			contentMapping.ClearContent(Id, clearContentPersist);
		}

		private void clearContentPersist()
		{
			using (var command = SqlDocDb.Instance.getCommand())
			{
				string query = "DELETE FROM Content WHERE id_version = :ver";

				command.CommandText = query;
				command.Parameters.Add(SqlDocDb.Instance.getParameter(":ver", Id));
				command.ExecuteNonQuery();
			}
		}

		public override void DeleteContent(ContentInfo ci)
		{
			// The lambda captures ci so the cache can run the delete for that one row.
			contentMapping.DeleteContent(ci, () => deleteContentPersist(ci));
		}

		private void deleteContentPersist(ContentInfo ci)
		{
			using (var command = SqlDocDb.Instance.getCommand())
			{
				// Removes only the row that matches both this version's id and ci's file name.
				string query = "DELETE FROM Content WHERE id_version = :ver AND filename = :file";

				command.CommandText = query;
				command.Parameters.Add(SqlDocDb.Instance.getParameter(":ver", Id));
				command.Parameters.Add(SqlDocDb.Instance.getParameter(":file", ci.Filename));
				command.ExecuteNonQuery();
			}
		}

		public override void SetDownloadedWhole()
		{
			// Marks every content row as fully downloaded by copying each row's size into
			// downloaded_size.
			contentMapping.SetDownloadedAll(this, downloadWholePersist);
		}

		private void downloadWholePersist()
		{
			using (var command = SqlDocDb.Instance.getCommand())
			{
				string query = "UPDATE Content SET downloaded_size = size WHERE id_version = :ver";

				command.CommandText = query;
				command.Parameters.Add(SqlDocDb.Instance.getParameter(":ver", Id));
				command.ExecuteNonQuery();
			}
		}

		public override void SetDownloadedNone()
		{
			// Counterpart of SetDownloadedWhole; its callback sets downloaded_size to 0 for every
			// content row of this version.
			contentMapping.SetDownloadedNone(this, downloadNonePersist);
		}

        protected override Stream OpenAudioMapping(bool allowWrite)
        {
            // Recomputed from AudioMapTemplate and FileName on every call, replacing any path
            // loaded from audio_map_file.
            MappingFilePath = string.Format(AudioMapTemplate, FileName);

            // Read-only calls return null when there is no path or no file. With allowWrite, the
            // file is opened in read/write mode and created if it does not exist.
            if (string.IsNullOrEmpty(MappingFilePath) && !allowWrite)
                //file not exists, nothing to read
                return null;

            if (!File.Exists(MappingFileFullPath) && !allowWrite)
                 return null;

            // FileShare.Read lets other openers read but not write while this stream is open. The
            // caller must dispose the returned stream.
            return File.Open(MappingFileFullPath, FileMode.OpenOrCreate, allowWrite ? FileAccess.ReadWrite : FileAccess.Read, FileShare.Read);
        }


        /// <summary>
        /// Evaluated on every read by checking the disk; the result is not cached.
        /// </summary>
        public override bool AudioMappingIsStored => CheckIfMappingIsStored();

        /// <summary>
        /// Uses the current MappingFilePath as it stands, without rebuilding it from the template
        /// as OpenAudioMapping does.
        /// </summary>
        private bool CheckIfMappingIsStored()
        {
            if (string.IsNullOrEmpty(MappingFilePath))
                return false;

            return File.Exists(MappingFileFullPath);
        }

        private void downloadNonePersist()
		{
			using (var command = SqlDocDb.Instance.getCommand())
			{
				string query = "UPDATE Content SET downloaded_size = 0 WHERE id_version = :ver";

				command.CommandText = query;
				command.Parameters.Add(SqlDocDb.Instance.getParameter(":ver", Id));
				command.ExecuteNonQuery();
			}
		}

        public override ContentInfo GetContentByHash(byte[] hash)
        {
            return contentMapping.GetContentByHash(hash, Id);
        }

        /// <summary>
        /// Resolved once from the IoC container and shared by all instances. LastLocalPosition uses
        /// it to announce position changes of audio versions.
        /// </summary>
        private static readonly IAudioPositionChangedNotificationController _audioPositionChangedNotificationController = IoC.Instance.Resolve<IAudioPositionChangedNotificationController>();

        #region New Members

        #region "fields1"

        /// <summary>
        /// Starts true so the first DrmKey read attempts a lookup. A lookup that finds no key sets
        /// it false, so later reads return null without querying again until a key is assigned.
        /// </summary>
        bool hasDrmKey = true;

        long id;
		long docSize;
		long documentId;
		DocumentInfo doc;
		string docName;
		string docAuthor;
		long? docCategory;

		DocumentKey drmKey;
		long version;

		DateTime downloadDate;
		DateTime publishDate;
		string fileName;
		long? lastPos;
        long? lastLocalPos;
		string desc;
		string issName;
		bool trashed;
		long timeSpent;
		long totalTimeSpent;
		long totalAccessCount;
		/// <summary>
		/// Stays -1 until AvailableVersion is loaded or assigned.
		/// </summary>
		long _availableVersion = -1;

		DateTime? lastMetaSync;
		DateTime? lastRatingSync;

		DateTime? _lastPositionModified;

		DateTime? _firstDownloadDate;

	    PresentationMode? _presentationMode;

		long totalWordsCount;

		DateTime? startDate;
		DateTime? endDate;
		bool isIndexed;

		bool isSample;

		ContentType type;
		bool isHybrid = false;
		ContentType selectedType;
		bool isUnlimited;
		int? totalLmgPages;

		bool isRevoked;
		DateTime? lastTrashChange;
		string serializedRegions;
		string coverUrl;

		/// <summary>
		/// True for objects made by the parameterless constructor until an id is obtained; the
		/// reader constructor leaves it false. It decides INSERT versus UPDATE in persistChanges
		/// and whether updateIdFromDb queries.
		/// </summary>
		protected bool isNew;

		string audioVoiceName;
		TimeSpan audioDuration;
		bool isArtificialVoice;
		string syncedAudioVoiceName;
		TimeSpan syncedAudioDuration;
		bool syncedIsArtificialVoice;
		long? linkedEbookVersionId;
		/// <summary>
		/// The WasRetrieved flags record that a lookup has already run, so a null result is not
		/// looked up again.
		/// </summary>
		VersionInfo linkedEbook;
		bool linkedEbookWasRetrieved;
		long? _linkedAudiobookVersionId;
		VersionInfo _linkedAudiobook;
		bool _linkedAudiobookWasRetrieved;
		bool hasAudioSynchronized;
        #endregion
		#region "Extra fields=privated previously"
		bool _ratingDialogShown;
		DateTime? _lastModificationDate;
        #endregion

		/// <summary>
		/// The setter is protected; persistChanges and updateIdFromDb assign it once the row id is
		/// known.
		/// </summary>
		public override long Id
		{
			get
			{
				return id;
			}
            protected set
			{
				retrievedFields |= Retrieval.ID;
				id = value;
			}
		}

		/// <summary>
		/// Like most setters below, this stores the value and ORs the matching Retrieval bit into
		/// retrievedFields. That bit is what makes persistChanges write the column on the next
		/// save.
		/// </summary>
		public override long DocumentSize
		{
			get
			{
				return docSize;
			}
			set
			{
				retrievedFields |= Retrieval.SIZE;
				docSize = value;
			}
		}

		/// <summary>
		/// Read-only here; it changes only through loading or the Document setter.
		/// </summary>
		public override long DocumentId
		{
			get
			{
				return documentId;
			}
		}

        /// <summary>
        /// All six audio columns share AUDIO_DATA, so changing any one of them rewrites all six on
        /// the next save.
        /// </summary>
        public override string AudioVoiceName
		{
            get
			{
                return audioVoiceName;
			}

            set
			{
				audioVoiceName = value;
				retrievedFields |= Retrieval.AUDIO_DATA;
			}
		}

        public override TimeSpan AudioDuration
		{
            get
			{
                return audioDuration;
			}

            set
			{
				audioDuration = value;
				retrievedFields |= Retrieval.AUDIO_DATA;
			}
		}

        public override bool IsArtificialVoice
		{
            get
			{
                return isArtificialVoice;
			}

            set
			{
				isArtificialVoice = value;
				retrievedFields |= Retrieval.AUDIO_DATA;
			}
		}

        /// <summary>
        /// The three synced-audio fields share SYNC_AUDIO_DATA and are saved together.
        /// </summary>
        public override string SyncedAudioVoiceName
        {
            get
            {
                return syncedAudioVoiceName;
            }

            set
            {
                syncedAudioVoiceName = value;
                retrievedFields |= Retrieval.SYNC_AUDIO_DATA;
            }
        }

        public override TimeSpan SyncedAudioDuration
        {
            get
            {
                return syncedAudioDuration;
            }

            set
            {
                syncedAudioDuration = value;
                retrievedFields |= Retrieval.SYNC_AUDIO_DATA;
            }
        }

        public override bool SyncedAudioIsArtificial
        {
            get
            {
                return syncedIsArtificialVoice;
            }

            set
            {
                syncedIsArtificialVoice = value;
                retrievedFields |= Retrieval.SYNC_AUDIO_DATA;
            }
        }

        public override long? LinkedEbookVersionId
        {
            get
            {
                return linkedEbookVersionId;
            }

            set
            {
                linkedEbookVersionId = value;
                retrievedFields |= Retrieval.AUDIO_DATA;
            }
        }

        /// <summary>
        /// Looks the linked version up by linkedEbookVersionId on the first read only. The lookup
        /// assigns through the setter, which also marks AUDIO_DATA, so merely reading this property
        /// can make the next save rewrite the audio columns. If getById returns null, the setter
        /// also clears linkedEbookVersionId.
        /// </summary>
        public override VersionInfo LinkedEbook
        {
            get
            {
                if (!linkedEbookWasRetrieved)
                {
                    if (linkedEbookVersionId.HasValue)
                    {
                        LinkedEbook = getById(linkedEbookVersionId.Value);
                    }

                    linkedEbookWasRetrieved = true;
                }

                return linkedEbook;
            }

            set
            {
                linkedEbook = value;
                // Keeps the stored id in step with the object; assigning null clears the id.
                linkedEbookVersionId = value == null ? (long?) null : value.Id;
                linkedEbookWasRetrieved = true;
                retrievedFields |= Retrieval.AUDIO_DATA;
            }
        }

        public override long? LinkedAudiobookVersionId
        {
            get
            {
                return _linkedAudiobookVersionId;
            }

            set
            {
                _linkedAudiobookVersionId = value;
                retrievedFields |= Retrieval.LINKED_AUDIO;
            }
        }

        /// <summary>
        /// Same lazy pattern as LinkedEbook, but it marks LINKED_AUDIO and clears
        /// _linkedAudiobookVersionId when the lookup returns null.
        /// </summary>
        public override VersionInfo LinkedAudiobook
        {
            get
            {
                if (!_linkedAudiobookWasRetrieved)
                {
                    if (_linkedAudiobookVersionId.HasValue)
                    {
                        LinkedAudiobook = getById(_linkedAudiobookVersionId.Value);
                    }

                    _linkedAudiobookWasRetrieved = true;
                }

                return _linkedAudiobook;
            }

            set
            {
                _linkedAudiobook = value;
                _linkedAudiobookVersionId = value == null ? (long?) null : value.Id;
                _linkedAudiobookWasRetrieved = true;
                retrievedFields |= Retrieval.LINKED_AUDIO;
            }
        }

        public override bool HasAudioSynchronized
        {
            get
            {
                return hasAudioSynchronized;
            }

            set
            {
                hasAudioSynchronized = value;
                retrievedFields |= Retrieval.AUDIO_DATA;
            }
        }

        /// <summary>
        /// Loaded by documentId on first read. A null result is not remembered, so each later read
        /// retries. The internal setter marks DOCUMENT_ID but keeps the old documentId when given
        /// null.
        /// </summary>
        public override DocumentInfo Document
		{
			get
			{
				if (doc == null)
				{
					doc = DocumentInfo.getById(documentId);
				}
				return doc;
			}
			internal set
			{
				retrievedFields |= Retrieval.DOCUMENT_ID;
				doc = value;
				if (doc != null)
				{
					documentId = doc.Id;
				}
			}
		}

		/// <summary>
		/// Rows loaded with TITLE already hold the name; otherwise it is taken from DocumentInfo
		/// and cached. If no document is found it stays null, and the lookup repeats on the next
		/// read.
		/// </summary>
		public override string DocumentName
		{
			get
			{
				if (docName == null)
				{
					DocumentInfo d = DocumentInfo.getById(DocumentId);
					if (d != null)
					{
						docName = d.Name;
					}
				}

				return docName;
			}
		}

		/// <summary>
		/// Same caching as DocumentName, seeded from the author column when AUTHOR was loaded.
		/// </summary>
		public override string DocumentAuthor
		{
			get
			{
				if (docAuthor == null)
				{
					DocumentInfo d = DocumentInfo.getById(DocumentId);
					if (d != null)
					{
						docAuthor = d.Author;
					}
				}

				return docAuthor;
			}
		}

		/// <summary>
		/// Resolves the category id once: from the loaded row, else from the owning document, else
		/// CategoryInfo.Book. The CategoryInfo object itself is fetched by id on every read.
		/// </summary>
		public override CategoryInfo DocumentCategory
		{
			get
			{
				if (docCategory == null)
				{
					if (Document != null)
					{
						docCategory = Document.Category.Id;
					}
					else
					{
						DocumentInfo d = DocumentInfo.getById(DocumentId);
						if (d != null)
						{
							docCategory = d.Category.Id;
						}
						else
						{
							docCategory = CategoryInfo.Book.Id;
						}
					}
				}

				return CategoryInfo.getById(docCategory.Value);
			}
		}

		/// <summary>
		/// Returns the EncryptionKey held by this document's DocumentKey. KeyForDocumentId is not
		/// queried again after a lookup has found nothing.
		/// </summary>
		public override Ralmetra.Core.Utils.Encryption.EncryptionKey DrmKey
		{
			get
			{
				if ((drmKey == null) && (hasDrmKey))
				{
					drmKey = DocumentKey.KeyForDocumentId(DocumentId);

					if (drmKey == null)
						hasDrmKey = false;
				}

				if (drmKey == null)
					return null;
				else
					return drmKey.Key;
			}
			// Sets hasDrmKey back to true after an earlier lookup found nothing. The getter then
			// returns drmKey.Key directly, because drmKey is no longer null.
			set
			{
				// If no key exists yet, a new SqlDocumentKey is created here, with DocumentId set
				// from this version's document id.
				if (drmKey == null)
				{
					drmKey = new SqlDocumentKey { DocumentId = documentId };
				}

				drmKey.Key = value;
				hasDrmKey = true;
			}
		}

		public override long Version
		{
			get
			{
				return version;
			}
			set
			{
				retrievedFields |= Retrieval.VERSION;
				version = value;
			}
		}

		public override DateTime DownloadDate
		{
			get
			{
				return downloadDate;
			}
			set
			{
				retrievedFields |= Retrieval.DOWNLOAD_DATE;
				downloadDate = value;
			}
		}

		public override DateTime PublishDate
		{
			get
			{
				return publishDate;
			}
			set
			{
				retrievedFields |= Retrieval.PUBLISH_DATE;
				publishDate = value;
			}
		}

		public override string FileName
		{
			get
			{
				return fileName;
			}
			set
			{
				retrievedFields |= Retrieval.FILE_NAME;
				fileName = value;
			}
		}

		/// <summary>
		/// Besides marking LAST_POSITION, it stamps LastPositionModified only while no local
		/// position exists. When automatic sync is off, it also copies the value into
		/// LastLocalPosition, which stamps the time again and may notify audio listeners, so the
		/// two positions stay equal.
		/// </summary>
		public override long? LastAccessPosition
		{
			get
			{
				return lastPos;
			}
			set
			{
				retrievedFields |= Retrieval.LAST_POSITION;
				lastPos = value;

				if (!lastLocalPos.HasValue)
				{
					LastPositionModified = DateTime.Now;
				}

				if (!Config.Instance.SyncSettings.SyncAuto)
				{
					LastLocalPosition = value;
				}
			}
		}

		/// <summary>
		/// Marks LAST_ACCESS after the base class stores the date, so last_access_time is written
		/// on the next save.
		/// </summary>
		protected override void saveLastAccessDate(DateTime? date)
		{
			base.saveLastAccessDate(date);
			retrievedFields |= Retrieval.LAST_ACCESS;
		}

        /// <summary>
        /// Every assignment stamps LastPositionModified with the local time, even when the value is
        /// unchanged. For audio versions, it also notifies the shared controller with this
        /// version's Id.
        /// </summary>
        public override long? LastLocalPosition
        {
            get
            {
                return lastLocalPos;
            }
            set
            {
                retrievedFields |= Retrieval.LAST_LOCAL_POSITION;
                lastLocalPos = value;
                LastPositionModified = DateTime.Now;
                if (IsAudio)
                {
                    _audioPositionChangedNotificationController.NotifyAudioPositionChanged(Id);
                }
            }
        }

        /// <summary>
        /// The value lives in the base class; this override only adds ACCESS_COUNT to the mask.
        /// </summary>
        public override int AccessCount
		{
			get
			{
				return base.AccessCount;
			}
			internal set
			{
				retrievedFields |= Retrieval.ACCESS_COUNT;
				base.AccessCount = value;
			}
		}

		/// <summary>
		/// Marks ACCESS_COUNT before the base method runs, so the synchronized count is saved on
		/// the next save.
		/// </summary>
		public override void setAccessCountSynchronized()
		{
			retrievedFields |= Retrieval.ACCESS_COUNT;
			base.setAccessCountSynchronized();
		}

		/// <summary>
		/// Marks both USER_RATING and RATING_EDITED, so the next save writes user_rating and
		/// user_rating_edited, the latter taken from UserRatingEdited.
		/// </summary>
		public override int? UserRating
		{
			get
			{
				return base.UserRating;
			}
			set
			{
				retrievedFields |= Retrieval.USER_RATING | Retrieval.RATING_EDITED;
				base.UserRating = value;
			}
		}

		public override string Description
		{
			get
			{
				return desc;
			}
			set
			{
				retrievedFields |= Retrieval.DESCRIPTION;
				desc = value;
			}
		}

		public override string IssueName
		{
			get
			{
				return issName;
			}
			set
			{
				retrievedFields |= Retrieval.ISSUE_NAME;
				issName = value;
			}
		}

		/// <summary>
		/// Every assignment also stamps LastTrashChange with the current local time, which marks
		/// TRASH_TS.
		/// </summary>
		public override bool IsTrashed
		{
			get
			{
				return trashed;
			}
			internal set
			{
				retrievedFields |= Retrieval.IS_TRASHED;

				trashed = value;
				LastTrashChange = DateTime.Now;
			}
		}

		public override int Progress
		{
			get
			{
				return base.Progress;
			}
			set
			{
				retrievedFields |= Retrieval.PROGRESS;
				base.Progress = value;
			}
		}

		public override long TimeSpent
		{
			get
			{
				return timeSpent;
			}
			set
			{
				retrievedFields |= Retrieval.TIME_SPENT;
				timeSpent = value;
			}
		}

		public override long TotalTimeSpent
		{
			get
			{
				return totalTimeSpent;
			}
			set
			{
				retrievedFields |= Retrieval.TOTAL_TIME_SPENT;
				totalTimeSpent = value;
			}
		}

		public override long TotalAccessCount
		{
			get
			{
				return totalAccessCount;
			}
			set
			{
				retrievedFields |= Retrieval.TOTAL_ACCESS_COUNT;
				totalAccessCount = value;
			}
		}

		/// <summary>
		/// Persisted in the last_position_sync column; it shares LAST_SYNC_DATES with
		/// LastRatingSync.
		/// </summary>
		public override DateTime? LastMetaSync
		{
			get
			{
				return lastMetaSync;
			}
			set
			{
				retrievedFields |= Retrieval.LAST_SYNC_DATES;
				lastMetaSync = value;
			}
		}

		public override DateTime? LastRatingSync
		{
			get
			{
				return lastRatingSync;
			}
			set
			{
				retrievedFields |= Retrieval.LAST_SYNC_DATES;
				lastRatingSync = value;
			}
		}

		/// <summary>
		/// Protected setter: the position setters above update it, not outside callers.
		/// </summary>
		public override DateTime? LastPositionModified
		{
			get
			{
				return _lastPositionModified;
			}
            protected set
			{
				retrievedFields |= Retrieval.LAST_POSITION_MODIFIED;
                _lastPositionModified = value;
			}
		}

		public override DateTime? FirstDownloadDate
		{
			get
			{
				return _firstDownloadDate;
			}
			set
			{
				retrievedFields |= Retrieval.FIRST_DOWNLOAD_DATE;
				_firstDownloadDate = value;
			}
		}

		public override PresentationMode? PresentationMode
		{
			get
			{
				return _presentationMode;
			}
			set
			{
				retrievedFields |= Retrieval.PRESENTATION_MODE;
				_presentationMode = value;
			}
		}

		/// <summary>
		/// The setter marks no bit; the column is written on every save anyway.
		/// </summary>
		public override long TotaWordsCount
		{
			get
			{
				return totalWordsCount;
			}
			set
			{
				totalWordsCount = value;
			}
		}

		public override DateTime? StartDate
		{
			get
			{
				return startDate;
			}
			set
			{
				retrievedFields |= Retrieval.START_DATE;
				startDate = value;
			}
		}

		public override DateTime? EndDate
		{
			get
			{
				return endDate;
			}
			set
			{
				retrievedFields |= Retrieval.END_DATE;
				endDate = value;
			}
		}

		public override bool IsIndexed
		{
			get
			{
				return isIndexed;
			}
			set
			{
				retrievedFields |= Retrieval.INDEX;
				isIndexed = value;
			}
		}

		public override bool IsSample
		{
			get
			{
				return isSample;
			}
			set
			{
				retrievedFields |= Retrieval.IS_SAMPLE;
				isSample = value;
			}
		}

		public override long AvailableVersion
		{
			get
			{
				return _availableVersion;
			}
			set
			{
				retrievedFields |= Retrieval.AVAILABLE_VERSION;
				_availableVersion = value;
			}
		}

		/// <summary>
		/// True only for the exact, case-sensitive file names "manual-pl" and "manual-en".
		/// </summary>
		public override bool IsManual
		{
			get
			{
				return ((FileName == "manual-pl") || (FileName == "manual-en"));
			}
		}

		/// <summary>
		/// Marks RATING_EDITED before the base method runs, so user_rating_edited is saved next
		/// time.
		/// </summary>
		public override void setRatingSynchronized()
		{
			retrievedFields |= Retrieval.RATING_EDITED;
			base.setRatingSynchronized();
		}

		public override ContentType ContentType
		{
			get
			{
				return type;
			}
			set
			{
				type = value;
				retrievedFields |= Retrieval.CONTENT_TYPE;
			}
		}

		public override bool IsHybrid
		{
			get
			{
				return isHybrid;
			}
			set
			{
				isHybrid = value;
				retrievedFields |= Retrieval.IS_HYBRID;
			}
		}

		public override ContentType SelectedContentType
		{
			get
			{
				return selectedType;
			}
			set
			{
				selectedType = value;
				retrievedFields |= Retrieval.SELECTED_CONTENT_TYPE;
			}
		}

		public override bool IsUnlimited
		{
			get
			{
				return isUnlimited;
			}
			set
			{
				isUnlimited = value;
				retrievedFields |= Retrieval.IS_UNLIMITED;
			}
		}

		public override int? TotalRalmetraPages
		{
			get
			{
				return totalLmgPages;
			}
			set
			{
				totalLmgPages = value;
				retrievedFields |= Retrieval.RALMETRA_PAGES;
			}
		}

		public override bool IsRevoked
		{
			get
			{
				return isRevoked;
			}
			set
			{
				isRevoked = value;
				retrievedFields |= Retrieval.IS_REVOKED;
			}
		}

		public override DateTime? LastTrashChange
		{
			get
			{
				return lastTrashChange;
			}
			set
			{
				lastTrashChange = value;
				retrievedFields |= Retrieval.TRASH_TS;
			}
		}

		/// <summary>
		/// Read-only outside this class; only loading and persistChanges change it.
		/// </summary>
		internal override string SerializedRegions
		{
			get
			{
				return serializedRegions;
			}
		}

        public override string CoverUrl
        {
            get
            {
                return coverUrl;
            }

            set
            {
			coverUrl = value;
			retrievedFields |= Retrieval.COVER_URL;
        }
        }

		#region "Extra relaised, properties=privated previously"
		public override bool RatingDialogShown 
		{
		  get
		  {
		    return _ratingDialogShown;
		  }
		  set
		  {
		    _ratingDialogShown = value;
		    retrievedFields |= Retrieval.RATING_DIALOG_SHOWN;
		  }
		}

		public override DateTime? LastModificationDate
		{
		  get
		  {
		    return _lastModificationDate;
		  }
		  set
		  {
		    _lastModificationDate = value;
		    retrievedFields |= Retrieval.LAST_MODIFICATION_DATE;
		  }
		}
        #endregion

        #endregion
    }
}
