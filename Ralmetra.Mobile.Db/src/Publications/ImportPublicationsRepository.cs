/*
 * Migrates legacy database rows into Realm objects. ImportPublications runs first and returns a
 * map from legacy version ids to the new publications' local ids. ImportSynchrobooks,
 * ImportTimeStats, ImportContentData, ImportTextFragments and ImportBookShelves take that map and
 * need those publications to be stored already. ImportAudioTocs and ImportPublicationKeys find
 * publications by remote id instead, and ImportAudioContent does no lookup at all. A row whose
 * publication cannot be resolved is logged and skipped, so it does not stop the import.
 * RemoveAllData deletes every type these methods create in a single write.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Core.Utils.Client.Log;
using Ralmetra.Mobile.Db.Audio.Models;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Data;
using Ralmetra.Mobile.Common.Events;
using Ralmetra.Mobile.Db.Publications.Stats;
using Ralmetra.Mobile.Db.Shelves;
using Ralmetra.Mobile.Db.TextFragments.Models;
using Ralmetra.Mobile.LegacyDB.Models;
using Ralmetra.Mobile.LegacyDB.Models.Audio;
using Ralmetra.Mobile.LegacyDB.Models.Publications;
using Ralmetra.Mobile.LegacyDB.Models.Shelves;
using Realms;
using Optional.Unsafe;

namespace Ralmetra.Mobile.Db.Publications
{
	/// <summary>
	/// Writes go through the Realm given to the constructor, reached via the base class's Realm
	/// property and its Add and Write helpers.
	/// </summary>
	internal class ImportPublicationsRepository: BasePublicationRepository, IImportPublicationsRepository
	{
		/// <summary>
		/// Only ImportSynchrobooks uses this; the other methods log through the LogWarning and
		/// LogDebug calls made on this.
		/// </summary>
		private readonly ILogService _logService;

		public ImportPublicationsRepository(Realm realm, ILogService logService)
			: base(realm)
		{
			_logService = logService;
		}

		/// <summary>
		/// Both arguments are required. The returned map is keyed by the legacy VersionInfoDto.Id,
		/// which the other import methods resolve through VersionId or LinkedEbookId.
		/// </summary>
		public IReadOnlyDictionary<long, Guid> ImportPublications(IEnumerable<VersionInfoDto> legacyPublications, IEnumerable<DocumentDto> legacyDocuments)
		{
			if (legacyPublications == null)
			{
				throw new ArgumentNullException(nameof(legacyPublications));
			}

			if (legacyDocuments == null)
			{
				throw new ArgumentNullException(nameof(legacyDocuments));
			}

			// ToDictionary throws on two documents with the same RemoteId, and this happens before
			// anything is written.
			var docs = legacyDocuments.ToDictionary(x => x.RemoteId, x => x);

			var resultMap = new Dictionary<long, Guid>();

			var publicationsToAdd = new List<Publication>();
			// Publications are mapped and added in ascending legacy Id order.
			foreach (var dto in legacyPublications.OrderBy(d => d.Id))
			{
				// Samples are never imported and get no map entry, so rows of other tables that
				// point at a sample are skipped later.
				if (dto.IsSample)
				{
					MigrationEvents.SampleFound.Publish(dto.FileName);
					continue;	
				}
				// A publication with no document row under the same RemoteId is skipped and also
				// gets no map entry.
				if (!docs.ContainsKey(dto.RemoteId))
				{
					this.LogWarning($"ImportPublications Unable to import publication remoteId {dto.RemoteId} missing documentId in Document table");
					continue;
				}

				var document = docs[dto.RemoteId];

				var publication = MapToPublication(dto, document);
				// LocalId is read from the new object before it is stored. A repeated legacy Id
				// would overwrite the earlier entry.
				resultMap[dto.Id] = publication.LocalId;
				publicationsToAdd.Add(publication);
			}

			// All mapped publications are stored by one Add call after the loop.
			Add(publicationsToAdd);

			return new ReadOnlyDictionary<long, Guid>(resultMap);	
		}

		private static Publication MapToPublication(VersionInfoDto dto, DocumentDto document)
		{
			// Title, Author and IsLocalOnly come from the document; the other fields come from the
			// version row. Each DateTimeOffset built from a DateTime takes its offset from the
			// value's Kind: zero for Utc, the local offset otherwise. Nullable legacy dates stay
			// null. TrashedDateVale (for trashed rows) and FirstDownloadDate are set to the
			// current time. Imported documents get the default cover instead of CoverUrl. A
			// SyncedAudioDuration of 0 becomes null. A missing PresentationMode becomes ReflowText
			// for an Ebook and Info for any other content type.
			var publication = new Publication
			{
				RemoteId = dto.RemoteId,
				Title = document.Name,
				Author = document.Author,
				IsLocalOnly = document.IsImported,
				DocumentSize = dto.DocumentSize,
				Version = dto.Version,
				DownloadDate = new DateTimeOffset(dto.DownloadDate),
				PublishDate = new DateTimeOffset(dto.PublishDate),
				FileName = dto.FileName,
				LastAccessPositionValue = dto.LastAccessPosition,
				LastAccessValue = dto.LastAccess == null ? (DateTimeOffset?)null : new DateTimeOffset(dto.LastAccess.Value),
				AccessCount = dto.AccessCount,
				DescriptionValue = dto.Description,
				IssueNameValue = dto.IssueName,
				IsTrashed = dto.IsTrashed,
				TrashedDateVale = dto.IsTrashed ? DateTimeOffset.Now : (DateTimeOffset?) null,
				LastTrashedChangedValue =dto.LastTrashedChanged == null ? (DateTimeOffset?)null : new DateTimeOffset(dto.LastTrashedChanged.Value),
				Progress = dto.Progress,
				TimeSpentSeconds = dto.TimeSpentSeconds,
				TotalTimeSpentSeconds = dto.TotalTimeSpentSeconds,
				TotalAccessCount = dto.TotalAccessCount,
				StartDateValue = dto.StartDate == null ? (DateTimeOffset?)null : new DateTimeOffset(dto.StartDate.Value),
				EndDateValue = dto.EndDate == null ? (DateTimeOffset?)null : new DateTimeOffset(dto.EndDate.Value),
				IsSample = dto.IsSample,
				ContentTypeValue = (int)dto.ContentType,
				AvailableVersion = dto.AvailableVersion,
				IsUnlimited = dto.IsUnlimited,
				SerializedRegionsValue = dto.SerializedRegions,
				LastMetaDataSyncValue = dto.LastMetaDataSync == null ? (DateTimeOffset?)null : new DateTimeOffset(dto.LastMetaDataSync.Value),
				LastPositionModifiedValue = dto.LastPositionModified == null ? (DateTimeOffset?)null : new DateTimeOffset(dto.LastPositionModified.Value),
				FirstDownloadDate = DateTimeOffset.Now,
				LastLocalPositionValue = dto.LastLocalPosition,
				CoverUrlValue = document.IsImported ? Consts.DefaultCoverFileName : dto.CoverUrl,
				RatingValue = dto.Rating,
				RatingTimeSinceEditValue = dto.RatingTimeSinceEdit,
				LastRatingSyncValue = dto.LastRatingSync == null ? (DateTimeOffset?)null : new DateTimeOffset(dto.LastRatingSync.Value),
				AudioVoiceName = dto.AudioVoiceName,
				AudioDurationValue = dto.AudioDuration,
				IsTts = dto.IsTts,
				TotalRalmetraPages = dto.TotalRalmetraPages,
				HasLinkedAudio = dto.HasLinkedAudio,
				SyncedAudioIsTts = dto.SyncedAudioIsTts,
				SyncedAudioVoiceName = dto.SyncedAudioVoiceName,
				SyncedAudioDurationValue = dto.SyncedAudioDuration == 0 ? (long?)null : dto.SyncedAudioDuration,
				PresentationModeValue = dto.PresentationMode.HasValue ? (int)dto.PresentationMode.Value : (dto.ContentType == ContentType.Ebook ? (int)PresentationMode.ReflowText : (int)PresentationMode.Info),
				RatingShown = dto.WasRatingDialogShown
			};

			return publication;
		}

		public void ImportSynchrobooks(IEnumerable<VersionInfoDto> legacyPublications, IReadOnlyDictionary<long, Guid> idMap)
		{
			// The anonymous fields take their names from the lookups: EbookId holds the
			// audiobook's LinkedEbookId and AudiobookId holds its own Id. Only audiobook rows that
			// carry a link produce a pair.
			var synchrobooks = legacyPublications
				.Where(x => x.ContentType == ContentType.Audiobook && x.LinkedEbookId.HasValue)
				.Select(x => new { EbookId = x.LinkedEbookId.Value, AudiobookId = x.Id })
				.ToList();

			// With no linked audiobooks, the method returns without opening a write.
			if (synchrobooks.IsEmpty())
			{
				return;
			}

			// All pairs are created inside one Write.
			Write(() =>
			{
				foreach(var synchrobook in synchrobooks)
				{
					// Both legacy ids must be in the map. For example, a pair whose ebook was a
					// sample, or had no document row, is skipped here.
					if (!idMap.ContainsKey(synchrobook.EbookId) || !idMap.ContainsKey(synchrobook.AudiobookId))
					{
						this.LogDebug($"Unable to create synchrobook for ebookId:{synchrobook.EbookId} and audiobookId: {synchrobook.AudiobookId}");
						continue;
					}

					var ebookId = idMap[synchrobook.EbookId];
					var audiobookId = idMap[synchrobook.AudiobookId];

					// The mapped ids are read back through GetEbookById and GetAudiobookById, and
					// either lookup can still come back empty.
					var ebook = GetEbookById(ebookId);
					if (!ebook.HasValue)
					{
						_logService.Debug(this, $"Unable to create synchrobook ebook not found: {ebookId}");
						continue;
					}

					var ebookBase = ebook.ValueOrFailure();

					var audioBookPublication = GetAudiobookById(audiobookId);
					if (!audioBookPublication.HasValue) 
					{
						_logService.Debug(this, $"Unable to create synchrobook audiobook not found: {audiobookId}");
						continue;
					}

					var asdBase = audioBookPublication.ValueOrFailure();

					// The synchrobook takes the ebook's presentation mode.
					CreateSynchrobook(ebookBase, asdBase, ebookBase.PresentationMode);
				}
			});

		}

		public void ImportTimeStats(IEnumerable<TimeStatsDto> legacyTimeStats, IReadOnlyDictionary<long, Guid> idMap)
		{
			if (legacyTimeStats == null)
			{
				throw new ArgumentNullException(nameof(legacyTimeStats));
			}

			if (idMap == null)
			{
				throw new ArgumentNullException(nameof(idMap));
			}

			var timeStatsToAdd = new List<TimeStats>();
			foreach (var timeStats in legacyTimeStats)
			{
				// A row whose VersionId is not in the map is logged and skipped, and the loop goes
				// on.
				if (!idMap.ContainsKey(timeStats.VersionId))
				{
					this.LogWarning($"Unable to import time stat: { timeStats.Id}, missing version id {timeStats.VersionId}");
					continue;
				}
				var publicationId = idMap[timeStats.VersionId];
				var publication = FindById(publicationId);

				if (!publication.HasValue)
				{
					this.LogWarning($"Unable to import time stat: {timeStats.Id}, missing publication{publicationId}");
					continue;
				}

				var publicationBase = publication.ValueOrFailure();

				// LocalStartTime is read as a tick count. new DateTime(long) gives an Unspecified
				// kind, so the offset applied is the device's local one. UtcOffsetHours is the
				// current local offset truncated to whole hours: +05:30 gives 5. A null IsAudio is
				// stored as false.
				var objectToImport = new TimeStats
				{
					PublicationValue = publicationBase,
					LocalStartTime = new DateTimeOffset(new DateTime(timeStats.LocalStartTime)),
					LengthInSeconds = timeStats.ReadTimeSeconds,
					WordCountValue = timeStats.WordCount,
					Sent = timeStats.Send,
					SerializedRegionsValue = timeStats.SerializedRegions,
					IsAudio = timeStats.IsAudio ?? false,
					UtcOffsetHours = (int)DateTimeOffset.Now.Offset.TotalHours,
					WasListen = timeStats.WasListen,
					IsFinished = timeStats.IsFinished
				};

				timeStatsToAdd.Add(objectToImport);
			}

			// Add is skipped when nothing was collected.
			if (timeStatsToAdd.Any())
			{
				Add(timeStatsToAdd);
			}
		}

		public void ImportContentData(IEnumerable<ContentDto> contentData, IReadOnlyDictionary<long, Guid> idMap)
		{
			if (contentData == null)
			{
				throw new ArgumentNullException(nameof(contentData));
			}

			if (idMap == null)
			{
				throw new ArgumentNullException(nameof(idMap));
			}

			var contentToImport = new List<PublicationContent>();
			foreach (var dto in contentData)
			{
				// The map and publication checks follow the same skip-and-log pattern as
				// ImportTimeStats.
				if (!idMap.ContainsKey(dto.VersionId))
				{
					this.LogWarning($"Unable to import content: { dto.VersionId}, missing version id {dto.VersionId}");
					continue;
				}
				var publicationId = idMap[dto.VersionId];
				var publication = FindById(publicationId);

				if (!publication.HasValue)
				{
					this.LogWarning($"Unable to import content: {dto.VersionId}, missing publication{publicationId}");
					continue;
				}

				var publicationBase = publication.ValueOrFailure();

				// The percentage is floored, so DownloadedSize 512 of Size 1024 gives 50, and 1023
				// of 1024 gives 99.9, floored to 99. A Size of 0 or less counts as 100.
				var downloadProgress = dto.Size > 0 ? (int)Math.Floor(((float)dto.DownloadedSize / (float)dto.Size) * 100) : 100;
				// IsDownloaded holds only when the percentage reaches 100. Math.Min caps any value
				// above 100, so it still compares equal.
				var objectToImport = new PublicationContent
				{
					PublicationValue = publicationBase,
					ContentTypeValue = (int)dto.ContentType,
					FileName = dto.FileName,
					Size = dto.Size,
					HashValue = dto.Hash,
					Order = (short)dto.Order,
					IsDownloaded = Math.Min(100, downloadProgress) == 100
				};
				if (objectToImport.IsDownloaded)
				{
					// A publication is marked fully downloaded as soon as any one of its content
					// rows is complete.
					publicationBase.UpdateDownloadProgress(100);
				}

				contentToImport.Add(objectToImport);
			}

			// Content rows are stored together after the loop, only if there are any.
			if (contentToImport.Any())
			{
				Add(contentToImport);
			}
		}

		public void ImportTextFragments(IEnumerable<TextFragmentDto> textFragments, IReadOnlyDictionary<long, Guid> idMap)
		{
			if (textFragments == null)
			{
				throw new ArgumentNullException(nameof(textFragments));
			}

			if (idMap == null)
			{
				throw new ArgumentNullException(nameof(idMap));
			}

			var textFragmentsToImport = new List<TextFragment>();
			// Each fragment is resolved through the map and stored publication, as in the other
			// importers.
			foreach (var dto in textFragments)
			{
				if (!idMap.ContainsKey(dto.VersionId))
				{
					this.LogWarning($"Unable to import text fragment: { dto.VersionId}, missing version id {dto.VersionId}");
					continue;
				}
				var publicationId = idMap[dto.VersionId];
				var publication = FindById(publicationId);

				if (!publication.HasValue)
				{
					this.LogWarning($"Unable to import text fragment: {dto.VersionId}, missing publication{publicationId}");
					continue;
				}

				var publicationBase = publication.ValueOrFailure();

				// The legacy RemoteId is stored as its string form; the edit, sync and creation
				// times are copied unchanged.
				var objectToImport = new TextFragment
				{
					PublicationValue = publicationBase,
					ContentValue = dto.Content,
					NameValue = dto.Name,
					RemoteIdValue = dto.RemoteId.ToString(),
					EditTime = dto.EditTime,
					LastSyncTimeValue = dto.LastSyncTime,
					TextStart = dto.TextStart,
					TextLength = dto.TextLength,
					IsBookmark = dto.IsBookmark,
					IsRemoved = dto.IsRemoved,
					CreatedDate = dto.CreatedDate
				};

				textFragmentsToImport.Add(objectToImport);
			}

			if (textFragmentsToImport.Any())
			{
				Add(textFragmentsToImport);
			}
		}

		public void ImportBookShelves(IEnumerable<BookShelfDto> bookShelves, IEnumerable<BookShelfItemDto> shelfItems, IReadOnlyDictionary<long, Guid> idMap)
		{
			if (bookShelves == null)
			{
				throw new ArgumentNullException(nameof(bookShelves));
			}

			if (shelfItems == null)
			{
				throw new ArgumentNullException(nameof(shelfItems));
			}

			if (idMap == null)
			{
				throw new ArgumentNullException(nameof(idMap));
			}

			var bookShelvesToImport = new List<Shelf>();

			// The shelf items are materialized once because the list is filtered again for every
			// shelf.
			var shelfItemsList = shelfItems.ToList();

			foreach (var bookShelf in bookShelves)
			{
				// Every legacy shelf is imported, even when none of its items resolve. The legacy
				// shelf Id is used only for matching items and is not stored.
				var bookShelfToImport = new Shelf
				{
					Name = bookShelf.Name,
					EditTime = bookShelf.EditTime,
					LastSyncTimeValue = bookShelf.LastSyncTime,
					IsRemoved = bookShelf.IsRemoved,
					LastSyncNameValue = bookShelf.LastSyncName 
				};

				bookShelvesToImport.Add(bookShelfToImport);

				// Items are matched to shelves by ShelfId with a linear scan per shelf.
				foreach (var shelfItem in shelfItemsList.Where(x=> x.ShelfId == bookShelf.Id))
				{
					if (!idMap.ContainsKey(shelfItem.VersionId))
					{
						this.LogWarning($"ImportBookShelves: Unable to import shelf item shelfId: { bookShelf.Id}, missing version id {shelfItem.ShelfId}");
						continue;
					}
					var publicationId = idMap[shelfItem.VersionId];
					var publication = FindById(publicationId);

					if (!publication.HasValue)
					{
						this.LogWarning($"ImportBookShelves: Unable to import  shelf item shelfId: {shelfItem.VersionId}, missing publication{publicationId}");
						continue;
					}

					var publicationBase = publication.ValueOrFailure();

					// Publications are attached to the shelf's list before the shelf itself is
					// stored by the Add call after the loop.
					bookShelfToImport.PublicationList.Add(publicationBase);
				}
			}

			// Shelves and their publication lists are stored together by one Add call.
			if (bookShelvesToImport.Any())
			{
				Add(bookShelvesToImport);
			}
		}

		public void ImportAudioTocs(IEnumerable<AudioTocDto> audioTocs)
		{
			if (audioTocs == null)
			{
				throw new ArgumentNullException(nameof(audioTocs));
			}

			var audioChaptes = new List<AudioChapter>();

			// Chapters are grouped by audiobook remote id. Publications here are found by remote
			// id, not through a version-id map.
			var grouped = audioTocs.GroupBy(x => x.AudiobookRemoteId);
			foreach(var audioTocGroup in grouped)
			{
			
				// A group whose remote id matches no publication is logged and skipped, with none
				// of its chapters stored.
				var publication= FindPublicationByRemoteId(audioTocGroup.Key);

				if (!publication.HasValue)
				{
					this.LogWarning($"ImportAudioTocs: Unable to import audio toc, missing publication{audioTocGroup.Key}");
					continue;
				}
				// offset accumulates the duration of earlier chapters. Durations of 300, 200 and
				// 100 seconds, in FileIndex order, give offsets 0, 300 and 500, and a total of
				// 600.
				var offset = 0;
				var publicationBase = publication.ValueOrFailure();
				// maxProgress starts at 0 and ends as the highest DownloadProgress among the
				// group's chapters.
				var maxProgress = 0;
				foreach (var toc in audioTocGroup.OrderBy(toc => toc.FileIndex))
				{
					var objectToImport = new AudioChapter
					{
						PublicationValue = publicationBase,
						DownloadProgress = toc.DownloadProgress,
						FileIndex = toc.FileIndex,
						IsDownloaded = toc.IsDownloaded,
						LocalFilePath = toc.LocalFilePath,
						Size = toc.Size,
						TotalSeconds = toc.TotalSeconds,
						Title = toc.Title,
						Offset = offset
					};
					if (toc.DownloadProgress > maxProgress)
					{
						maxProgress = toc.DownloadProgress;
					}
					offset += toc.TotalSeconds;
					audioChaptes.Add(objectToImport); 
				}
				// The publication's totals are written in their own transaction for each group
				// right away, while the chapters are stored only after all groups are processed.
				Realm.RunInTransaction(() =>
				{
					publicationBase.TotalSeconds = offset;
					publicationBase.DownloadProgress = maxProgress;
				});
			}
			// The chapters of all groups are stored by one Add call, if any were built.
			if (audioChaptes.Any())
			{
				Add(audioChaptes);
			}
		}

		/// <summary>
		/// Voice rows keep the ebook and audiobook remote ids as given, with no publication lookup.
		/// LastUpdateCheckDateTime is set to the current time.
		/// </summary>
		public void ImportAudioContent(IEnumerable<AudioContentDto> audioContents)
		{
			if (audioContents == null)
			{
				throw new ArgumentNullException(nameof(audioContents));
			}
			var audioVoices = new List<AudioVoice>();
			foreach (var audioContent in audioContents)
			{ 
				var objectToImport = new AudioVoice
				{
					EbookRemoteIdValue = audioContent.EbookRemoteId,
					AudiobookRemoteId = audioContent.AudiobookRemoteId,
					LectorName = audioContent.LectorName,
					IsArtificial = audioContent.IsArtificial,
					NeedsGeneration = audioContent.NeedsGeneration,
					IsUnlimited = audioContent.IsUnlimited,
					AudiobookVersion = audioContent.Version,
					IsDefault = audioContent.IsDefault,
					RequireManualUpdate = audioContent.ForceManualUpdate,
					LastUpdateCheckDateTime = DateTimeOffset.Now,
					UserWasNotified = audioContent.UserWasNotified,
					RequireNotification = audioContent.SynchrobookRequireNotification,
					Conflict = audioContent.SynchrobookConflict
				};
			
				audioVoices.Add(objectToImport); 
			}

			if (audioVoices.Any())
			{
				Add(audioVoices);
			}
		}

		/// <summary>
		/// Keys are matched to publications by remote id. Each matched key is written in its own
		/// Write call.
		/// </summary>
		public void ImportPublicationKeys(IEnumerable<DocumentKeyDto> documentKeys)
		{
			if (documentKeys == null)
			{
				throw new ArgumentNullException(nameof(documentKeys));
			}

			foreach (var documentKey in documentKeys)
			{
				var publication = FindPublicationByRemoteId(documentKey.RemoteId);

				if (!publication.HasValue)
				{
					this.LogWarning($"ImportPublicationKeys: Unable to import publication key, missing publication{documentKey.RemoteId}");
					continue;
				}
				var publicationBase = publication.ValueOrFailure();

				Write(() =>
				{
					// The key and initialization vector are wrapped in a new PublicationKey and
					// set as the publication's KeyValue.
					var publicationKey = new PublicationKey
					{
						EncryptionKey = documentKey.Key,
						EncryptionInitVector = documentKey.Iv 
					};
					publicationBase.KeyValue = publicationKey;
				}
					);
			}
		}

		/// <summary>
		/// All eight imported types are removed within one Write, shelves and other dependent types
		/// before Publication.
		/// </summary>
		public void RemoveAllData()
		{
			Write(() =>
			{
				Realm.RemoveAll<Shelf>();
				Realm.RemoveAll<TextFragment>();
				Realm.RemoveAll<TimeStats>();
				Realm.RemoveAll<AudioChapter>();
				Realm.RemoveAll<AudioVoice>();
				Realm.RemoveAll<PublicationContent>();
				Realm.RemoveAll<PublicationKey>();
				Realm.RemoveAll<Publication>();
			});
		}
	}
}
