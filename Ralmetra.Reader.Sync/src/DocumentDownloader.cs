/*
 * Synchronizes the user's documents with the server. SynchronizeAll lists the remote documents and
 * uses ShouldDownloadUpdate to pick the ones to fetch. It sends new, shortcut or ordered items
 * through DoDownload and existing local copies through DoDownloadUpdate, collecting SyncItemInfo
 * results and confirmed publication ids. Per-content-type lazy settings decide whether only
 * metadata or the whole content is fetched, and audio linked to an ebook also gets an audio
 * mapping stored. Single-item paths (SynchronizeDoc, DownloadContentFile, GetCatalogueItem) first
 * query the server through GetSingleItemDocumentList, and each download or single-item query ends
 * with conn.Disconnect().
 */
using System.Net.Http;
using Ionic.Zip;
using Ralmetra.Core.Comm.Data.Filters;
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Comm.Enums;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Comm.Packets.Responses.Audio;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.Localization;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.IO;
using Ralmetra.Reader.Native;
using Ralmetra.Reader.Sync.Events;
using Ralmetra.Reader.Sync.Exceptions;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Ralmetra.Reader.Sync
{
	internal class DocumentDownloader : AbstractDownloader
	{
		protected ICoreConnection conn;

		private readonly IFilterCreator filterMaker;

		/// <summary>
		/// Matched against the end of the lowercased exception message, and only for samples, to
		/// show the expired-sample message instead of the generic one.
		/// </summary>
		private const string ErrMsgExpiredRequest = "forbidden.";

		private string Tag => GetType().ToString();

		/// <summary>
		/// Minimum silence on the connection before KeepAlive pings it during a long download loop.
		/// </summary>
		private readonly TimeSpan KeepAliveInterval = TimeSpan.FromMinutes(3);

		internal DocumentDownloader(ICoreConnection conn, SyncManager man, bool abort)
			: base(man, abort)
		{
			this.conn = conn;
			filterMaker = FilterCreatorFactory.Create();
		}

		/// <summary>
		/// Flags are tested in the order Audio, Epub, Mobi, Pdf, so an item carrying several takes
		/// the first match; an Audio|Epub item follows LazyAudioDownload. With none of these flags
		/// the whole content is downloaded.
		/// </summary>
		private bool ShouldDownloadMetaOnly(AbstractListItem item)
		{
			if (item.ContentType.HasFlag(DocumentContentType.Audio))
			{
				return Config.Instance.SyncSettings.LazyAudioDownload;
			}
			if (item.ContentType.HasFlag(DocumentContentType.Epub))
			{
				return Config.Instance.SyncSettings.LazyEpubDownload;
			}
			if (item.ContentType.HasFlag(DocumentContentType.Mobi))
			{
				return Config.Instance.SyncSettings.LazyMobiDownload;
			}
			if (item.ContentType.HasFlag(DocumentContentType.Pdf))
			{
				return Config.Instance.SyncSettings.LazyPdfDownload;
			}
			return false;
		}

		/// <summary>
		/// Pings only when at least KeepAliveInterval has passed since lastCommTime and returns the
		/// new timestamp, so the caller must feed the result back in. With the last contact two
		/// minutes ago the old time comes back unchanged; at three minutes a ping is sent and the
		/// current time is returned.
		/// </summary>
		private DateTimeOffset KeepAlive(ICoreConnection conn, DateTimeOffset lastCommTime)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			if (DateTimeOffset.Now - lastCommTime >= KeepAliveInterval)
			{
				conn.KeepAlive();
				return DateTimeOffset.Now;
			}
			return lastCommTime;
		}

		/// <summary>
		/// Appends a SyncItemInfo to ret for each attempted download. The returned list also holds
		/// local, already present documents that ShouldDownloadUpdate confirmed without
		/// downloading. Throws UserCancelledException when abort is seen before listing, after
		/// listing or before any document.
		/// </summary>
		internal List<PublicationId> SynchronizeAll(List<SyncItemInfo> ret)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			if (abort)
			{
				throw new UserCancelledException();
			}
			List<PublicationId> confirmed = new List<PublicationId>();
			manager.FireEvent(SyncState.CheckingDocs);
			Stopwatch listStopwatch = Stopwatch.StartNew();
			List<AbstractListItem> remoteItems = conn.ListDocuments(filterMaker.GetFilters());
			listStopwatch.Stop();
			DateTimeOffset lastConnCommTime = DateTimeOffset.Now;
			if (abort)
			{
				throw new UserCancelledException();
			}
			// Sorts by LinkedEbookId, with non-unlimited items and unlinked ones keyed as 0.
			// OrderBy is stable, so ties keep the server's order.
			remoteItems = (from t in remoteItems
				orderby (t is UnlimitedDocumentListItem unlimitedDocumentListItem) ? unlimitedDocumentListItem.LinkedEbookId.GetValueOrDefault() : 0L
				select t).ToList();
			List<DocumentInfo> allCustom = DocumentInfo.AllCustom;
			List<AbstractListItem> toDownload = new List<AbstractListItem>();
			foreach (AbstractListItem item in remoteItems)
			{
				// Null when the document is not in the local library, which ShouldDownloadUpdate
				// treats as a new download.
				DocumentInfo check = allCustom.FirstOrDefault((DocumentInfo di) => di.Id == item.Id);
				try
				{
					if (ShouldDownloadUpdate(item, check, confirmed))
					{
						toDownload.Add(item);
					}
				}
				catch (Exception)
				{
				}
			}
			int count = toDownload.Count;
			// When the native library supports page indexing, not-yet-indexed versions are added
			// so the total reported to listeners covers that work too.
			if (Platform.Instance.NativeLib.SupportsPageIndex)
			{
				count += VersionInfo.getNonIndexedCount();
			}
			manager.FireEvent(SyncState.BeforeDownloadDoc, count);
			List<DocumentInfo> possibleSynchrobooks = new List<DocumentInfo>(count);
			// Sync start time; CheckForNewSynchrobooks compares the linked ebook's download date
			// against it.
			DateTime Start = DateTime.Now;
			foreach (AbstractListItem remoteItem in toDownload)
			{
				if (abort)
				{
					// Audiobooks updated before the cancel are still checked for a new ebook link
					// before the exception leaves.
					CheckForNewSynchrobooks(possibleSynchrobooks, Start);
					throw new UserCancelledException();
				}
				lastConnCommTime = KeepAlive(conn, lastConnCommTime);
				manager.FireEvent(SyncState.BeforeSingleDocDownload, remoteItem);
				DocumentInfo localDoc = DocumentInfo.getById(remoteItem.Id);
				VersionInfo versionInfo = localDoc?.LatestVersion;
				SyncItemInfo syncItemInfo = null;
				// Missing, catalogue-shortcut and ordered items take the full new-download path. A
				// failure fires the error event and skips both confirmation and
				// SingleDocDownloadFinished.
				if (localDoc == null || localDoc.IsCatalogueShortcut || localDoc.IsOrderedItem)
				{
					syncItemInfo = DoDownload(remoteItem, localDoc, isSample: false, ShouldDownloadMetaOnly(remoteItem));
					ret.Add(syncItemInfo);
					if (syncItemInfo.Status == SyncItemStatus.FAILED)
					{
						manager.FireEvent(SyncState.DocumentDownloadError, remoteItem.Name, syncItemInfo.ErrorMessage);
						continue;
					}
					confirmed.Add(new PublicationId
					{
						DocumentId = remoteItem.Id,
						Version = remoteItem.Version
					});
				}
				else
				{
					// An audiobook with no linked ebook yet is remembered, so that after the loop
					// CheckForNewSynchrobooks can see whether this sync created the link.
					if (versionInfo.ContentType == ContentType.Audio && !versionInfo.LinkedEbookVersionId.HasValue)
					{
						possibleSynchrobooks.Add(localDoc);
					}
					// The flag is the inverse of the lazy setting: content is forced only when the
					// type is not downloaded lazily.
					syncItemInfo = DoDownloadUpdate(versionInfo, remoteItem, !ShouldDownloadMetaOnly(remoteItem));
					if (syncItemInfo != null)
					{
						ret.Add(syncItemInfo);
						if (syncItemInfo.Status == SyncItemStatus.OK)
						{
							confirmed.Add(new PublicationId
							{
								DocumentId = remoteItem.Id,
								Version = remoteItem.Version
							});
						}
					}
				}
				// Fired for updates even when the result is null or failed, unlike the
				// new-download branch.
				manager.FireEvent(SyncState.SingleDocDownloadFinished, syncItemInfo);
			}
			CheckForNewSynchrobooks(possibleSynchrobooks, Start);
			stopwatch.Stop();
			return confirmed;
		}

		/// <summary>
		/// For each remembered audiobook, re-reads the latest version and skips it if it is still
		/// unlinked. The event fires when the linked ebook's first download date (or its download
		/// date) is not later than syncStart, including when both are null. Exceptions from
		/// listeners are swallowed so the remaining hits are still reported.
		/// </summary>
		private void CheckForNewSynchrobooks(List<DocumentInfo> possibleHits, DateTime syncStart)
		{
			foreach (DocumentInfo possibleHit in possibleHits)
			{
				VersionInfo latestVersion = possibleHit.LatestVersion;
				if (!latestVersion.LinkedEbookVersionId.HasValue)
				{
					continue;
				}
				VersionInfo linkedEbook = latestVersion.LinkedEbook;
				if (!((linkedEbook.FirstDownloadDate ?? linkedEbook.DownloadDate) > syncStart))
				{
					try
					{
						SynchrobookEmergeEventArgs args = new SynchrobookEmergeEventArgs
						{
							Audiobook = latestVersion,
							Ebook = linkedEbook
						};
						manager.FireSynchrobookEmerge(args);
					}
					catch (Exception)
					{
					}
				}
			}
		}

		/// <summary>
		/// Downloads the mapping archive from mapping.Url into a temp file with a random name. The
		/// archive must hold exactly one entry, since Single throws otherwise; that entry is
		/// extracted into a second temp file, rewound and saved onto the audio version. The finally
		/// block deletes both temp files and ignores cleanup errors. The download blocks through
		/// .Result.
		/// </summary>
		public void StoreAudioMapping(VersionInfo audio, AudioMappingResponse mapping)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			using (HttpClient client = new HttpClient())
			{
				string archivePath = Guid.NewGuid().ToString();
				string mappingPath = Guid.NewGuid().ToString();
				try
				{
					using (Stream stream = Temp.createFileStream(archivePath))
					{
						using (Stream result = client.GetStreamAsync(mapping.Url).Result)
						{
							result.CopyTo(stream);
							// CopyTo leaves the stream at its end, so it is rewound before ZipFile
							// reads it.
							stream.Position = 0L;
							using (ZipFile zipFile = ZipFile.Read(stream))
							{
								ZipEntry zipEntry = zipFile.Entries.Single();
								using (Stream mappingStream = Temp.createFileStream(mappingPath))
								{
									zipEntry.Extract(mappingStream);
									mappingStream.Position = 0L;
									audio.SaveAudioMapping(mappingStream);
									audio.save();
								}
							}
						}
					}
				}
				finally
				{
					try
					{
						if (Temp.fileExists(archivePath))
						{
							Temp.remove(archivePath);
						}
					}
					catch (Exception)
					{
					}
					try
					{
						if (Temp.fileExists(mappingPath))
						{
							Temp.remove(mappingPath);
						}
					}
					catch (Exception)
					{
					}
				}
			}
			stopwatch.Stop();
		}

		/// <summary>
		/// Samples return right after DownloadSample, with the new version id set. Otherwise
		/// metadata is fetched and, for audio, the mapping is ensured. Lazy items and all audio
		/// items stop there, so audio content is never fetched whole on this path; everything else
		/// is downloaded whole. The connection is disconnected whether or not the download
		/// succeeds.
		/// </summary>
		private SyncItemInfo DoDownload(AbstractListItem d, DocumentInfo localDoc, bool isSample, bool lazy)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			try
			{
				SyncItemInfo syncItemInfo = DownloadUtils.CreateSyncItem(d, localDoc, SyncItemType.DOC);
				VersionInfo versionInfo = null;
				try
				{
					FilePartDownloader filePartDownloader = new FilePartDownloader(manager);
					if (isSample)
					{
						versionInfo = filePartDownloader.DownloadSample(d);
						syncItemInfo.CurrVersionId = versionInfo.Id;
						return syncItemInfo;
					}
					syncItemInfo = filePartDownloader.downloadMetadata(d, localDoc, conn, isSample: false, null, forceContentUpdate: false);
					if (d.ContentType.HasFlag(DocumentContentType.Audio) && !HasStoredAudioMapping(syncItemInfo))
					{
						versionInfo = EnsureAudioMapping(syncItemInfo);
					}
					if (lazy || d.ContentType.HasFlag(DocumentContentType.Audio))
					{
						return syncItemInfo;
					}
					versionInfo = VersionInfo.getVersionInfo(syncItemInfo.ItemId, syncItemInfo.CurrentVersion);
					filePartDownloader.DownloadWholeItem(versionInfo, conn);
				}
				catch (Exception ex)
				{
					// versionInfo is set only by EnsureAudioMapping or just before
					// DownloadWholeItem, so metadata is deleted only when a version was actually
					// resolved and the item was not lazy (or was a sample).
					if ((!lazy || isSample) && versionInfo != null)
					{
						try
						{
							VersionInfo.delete(versionInfo);
						}
						catch (Exception ex2)
						{
							Log.Warning(this, "failed to remove metadata: {0}", ex2);
						}
					}
					handleDownloadException(ex, syncItemInfo, null, update: false, isSample);
				}
				finally
				{
					conn.Disconnect();
				}
				return syncItemInfo;
			}
			finally
			{
				stopwatch.Stop();
			}
		}

		/// <summary>
		/// False when the version is not found locally.
		/// </summary>
		private bool HasStoredAudioMapping(SyncItemInfo si)
		{
			return VersionInfo.getVersionInfo(si.ItemId, si.CurrentVersion)?.AudioMappingIsStored ?? false;
		}

		/// <summary>
		/// Requests a mapping only when the audio version links to an ebook, passing the audio
		/// document id and the ebook's document id and version. The audio version is returned in
		/// both cases.
		/// </summary>
		private VersionInfo EnsureAudioMapping(SyncItemInfo si)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			try
			{
				VersionInfo versionInfo = VersionInfo.getVersionInfo(si.ItemId, si.CurrentVersion);
				if (!versionInfo.LinkedEbookVersionId.HasValue)
				{
					return versionInfo;
				}
				VersionInfo linkedEbook = VersionInfo.getById(versionInfo.LinkedEbookVersionId.Value);
				Stopwatch requestStopwatch = Stopwatch.StartNew();
				AudioMappingResponse audioMapping = conn.GetAudioMapping(versionInfo.DocumentId, linkedEbook.DocumentId, linkedEbook.Version);
				requestStopwatch.Stop();
				StoreAudioMapping(versionInfo, audioMapping);
				return versionInfo;
			}
			finally
			{
				stopwatch.Stop();
			}
		}

		/// <summary>
		/// Paper items are never picked here. Unknown, shortcut and ordered documents are always
		/// downloaded. Any other local document is confirmed at the remote version before the
		/// decision, so it counts as synced even when it is not fetched.
		/// </summary>
		private bool ShouldDownloadUpdate(AbstractListItem item, DocumentInfo check, List<PublicationId> confirmedDownloads)
		{
			if (item.CategoryId == CategoryInfo.Paper.Id)
			{
				return false;
			}
			if (check == null)
			{
				return true;
			}
			if (check.IsCatalogueShortcut || check.IsOrderedItem)
			{
				return true;
			}
			confirmedDownloads.Add(new PublicationId
			{
				DocumentId = check.Id,
				Version = item.Version
			});
			// Local version not newer than remote: download when no content is stored, when pure
			// audio just gained an ebook link, or when the type is not lazy. Otherwise only
			// AvailableVersion is recorded. For example, local v3, remote v5, a lazy epub with
			// content saves AvailableVersion=5 and returns false.
			if (check.LatestVersion.Version <= item.Version)
			{
				if (item.CategoryId == CategoryInfo.Paper.Id)
				{
					return true;
				}
				if (check.LatestVersion.HasDownloadedContent())
				{
					// Uses equality with Audio, so only items whose content type is exactly Audio
					// match, not combined flags.
					if (item.ContentType == DocumentContentType.Audio && item is UnlimitedDocumentListItem unlimitedDocumentListItem && unlimitedDocumentListItem.LinkedEbookId.HasValue && !check.LatestVersion.LinkedEbookVersionId.HasValue)
					{
						return true;
					}
					if (!ShouldDownloadMetaOnly(item))
					{
						return true;
					}
					if (check.LatestVersion.AvailableVersion != item.Version && check.LatestVersion.Version < item.Version)
					{
						check.LatestVersion.AvailableVersion = item.Version;
						check.LatestVersion.save();
					}
					// Lazy pure-audio items without an ebook link are still picked, which reaches
					// DoDownloadUpdate and its metadata refresh.
					if (item.ContentType == DocumentContentType.Audio && (!(item is UnlimitedDocumentListItem unlimitedDocumentListItem2) || !unlimitedDocumentListItem2.LinkedEbookId.HasValue))
					{
						return true;
					}
					return false;
				}
				return true;
			}
			if (item.CategoryId == CategoryInfo.Paper.Id && !check.hasVersion(item.Version))
			{
				return true;
			}
			// Local copy newer than remote: only audio without a stored mapping is picked, to
			// fetch that mapping.
			if (item.ContentType.HasFlag(DocumentContentType.Audio) && !check.LatestVersion.AudioMappingIsStored)
			{
				return true;
			}
			Log.Verbose(this, "doc {0} current version={1}, remote version={2}, category={3}. don't update!", item.Name, check.LatestVersion.Version, item.Version, item.CategoryId);
			return false;
		}

		/// <summary>
		/// Fetches the server entry for this single document, with the version filter forced when
		/// the latest version has no content, then updates it through DoDownloadUpdate.
		/// NoUpdateException from the lookup propagates to the caller.
		/// </summary>
		internal List<SyncItemInfo> SynchronizeDoc(DocumentInfo di, List<SyncItemInfo> ret, bool forceContentUpdate)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			// False both when LatestVersion is null and when it has no content, since a lifted
			// comparison with null is false.
			bool hasContent = di.LatestVersion?.GetContent().Count > 0;
			AbstractListItem abstractListItem = GetSingleItemDocumentList(di.Id, di.Name, di.LatestVersion.Version, !hasContent, sample: false)[0];
			List<PluginInfo> plugins = new List<PluginInfo>();
			SyncItemInfo syncItemInfo = DoDownloadUpdate(di.LatestVersion, abstractListItem, forceContentUpdate);
			if (syncItemInfo != null)
			{
				ret.Add(syncItemInfo);
			}
			Log.Verbose(this, "{0} new plugins installed", plugins.Count);
			if (plugins.Count > 0)
			{
				int loadIndex = 5000;
				foreach (PluginInfo item in plugins)
				{
					loadIndex = ((loadIndex <= item.LoadIndex) ? (item.LoadIndex + 1) : loadIndex);
				}
				PluginInfo plugin = PluginInfo.getById(di.Id);
				if (plugin != null)
				{
					plugin.LoadIndex = loadIndex;
					plugin.save();
				}
			}
			stopwatch.Stop();
			return ret;
		}

		/// <summary>
		/// The list query throws NoUpdateException if the server no longer offers this document at
		/// this version; its result is otherwise ignored before the single part is downloaded.
		/// </summary>
		internal void DownloadContentFile(ContentInfo content, ICoreConnection conn)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			DocumentInfo document = content.Version.Document;
			GetSingleItemDocumentList(document.Id, document.Name, content.Version.Version, force: true, sample: false);
			new FilePartDownloader(manager).downloadIssuePart(content, conn);
			stopwatch.Stop();
		}

		/// <summary>
		/// Non-samples are looked up on the server. Samples are built locally from catalogue data,
		/// as an unlimited item when the protocol supports it. The item is lazy only when both the
		/// catalogue setting and the per-type setting allow it. A failed download fires the error
		/// event and throws with its message.
		/// </summary>
		internal PublicationId GetCatalogueItem(CatalogueDownloadWrapper item, List<SyncItemInfo> result, bool isSample)
		{
			manager.FireEvent(SyncState.CheckingDocs);
			AbstractListItem abstractListItem = null;
			if (!isSample)
			{
				// The version filter is forced only for the Paper category.
				abstractListItem = GetSingleItemDocumentList(item.Id, item.Title, item.BookVersion, item.CategoryId == CategoryInfo.Paper.Id, sample: false)[0];
			}
			else
			{
				if (ProtocolVersions.HandlesUnlimited)
				{
					abstractListItem = new UnlimitedDocumentListItem
					{
						CategoryId = item.CategoryId,
						Description = item.Description,
						Id = item.Id,
						Name = item.Title,
						PublishDate = item.PublishDate,
						Publisher = item.Author,
						Version = item.BookVersion,
						IsHybrid = item.IsHybrid
					};
				}
				else
				{
					abstractListItem = new DocumentListItem
					{
						CategoryId = item.CategoryId,
						Description = item.Description,
						Id = item.Id,
						Name = item.Title,
						PublishDate = item.PublishDate,
						Publisher = item.Author,
						Version = item.BookVersion
					};
				}
				bool isPdf = item.Format.HasFlag(FileFormat.PDF);
				bool isMobi = item.Format.HasFlag(FileFormat.MOBI);
				bool isAudio = item.Format.HasFlag(FileFormat.AUDIO);
				bool isEpub = item.Format.HasFlag(FileFormat.EPUB);
				// The content type is derived from the catalogue format flags because no server
				// listing was fetched for samples.
				abstractListItem.ContentType = abstractListItem.GetContentType(isAudio, isPdf, isEpub, isMobi);
				manager.FireEvent(SyncState.BeforeDownloadDoc, 1);
			}
			manager.FireEvent(SyncState.BeforeSingleDocDownload, abstractListItem);
			DocumentInfo localDoc = DocumentInfo.getById(abstractListItem.Id);
			SyncItemInfo syncItemInfo = DoDownload(abstractListItem, localDoc, item.IsSample, Config.Instance.SyncSettings.LazyCatalogueDownload && ShouldDownloadMetaOnly(abstractListItem));
			result?.Add(syncItemInfo);
			if (syncItemInfo.Status == SyncItemStatus.FAILED)
			{
				manager.FireEvent(SyncState.DocumentDownloadError, abstractListItem.Name, syncItemInfo.ErrorMessage);
				throw new Exception(syncItemInfo.ErrorMessage);
			}
			// The sample record links the downloaded sample to its full book; any failure here,
			// such as an existing record, becomes "sample_already_in_library".
			if (item.IsSample)
			{
				try
				{
					SampleInfo sampleInfo = DocObjectsFactory.CreateSampleInfo(syncItemInfo.CurrVersionId.Value, syncItemInfo.ItemId);
					sampleInfo.FullBookId = item.FullDocId;
					sampleInfo.FullBookVersion = item.FullVersion;
					sampleInfo.save();
				}
				catch (Exception)
				{
					throw new InvalidOperationException("sample_already_in_library");
				}
			}
			manager.FireEvent(SyncState.SingleDocDownloadFinished, syncItemInfo);
			// A PublicationId comes back only for non-samples; sample requests return null.
			if (!isSample)
			{
				return new PublicationId
				{
					DocumentId = syncItemInfo.ItemId,
					Version = syncItemInfo.CurrentVersion
				};
			}
			return null;
		}

		/// <summary>
		/// Builds a filter of type 10 carrying docId, adds type 11 with the version when force is
		/// set and type 12 when sample is set, then the supported-format filters. It disconnects
		/// after listing. More than one result throws. None, or an older remote version without
		/// force, throws NoUpdateException: local 4 against remote 3 throws, while remote 4 passes.
		/// </summary>
		internal List<AbstractListItem> GetSingleItemDocumentList(long docId, string name, long version, bool force, bool sample)
		{
			manager.FireEvent(SyncState.CheckingDocs);
			List<AbstractQueryFilter> filters = new List<AbstractQueryFilter>();
			filters.Add(new DocumentListFilter
			{
				Type = 10,
				Argument = docId
			});
			if (force)
			{
				filters.Add(new DocumentListFilter
				{
					Type = 11,
					Argument = version
				});
			}
			if (sample)
			{
				filters.Add(new DocumentListFilter
				{
					Type = 12,
					Argument = 0
				});
			}
			filterMaker.AddSupportedFormatsFilters(filters);
			Stopwatch stopwatch = Stopwatch.StartNew();
			List<AbstractListItem> items = conn.ListDocuments(filters);
			stopwatch.Stop();
			conn.Disconnect();
			manager.FireEvent(SyncState.BeforeDownloadDoc, items.Count);
			if (items.Count > 1)
			{
				throw new Exception("Expected only one item but got " + items.Count);
			}
			if (items.Count == 0)
			{
				throw new NoUpdateException(name);
			}
			if (!force && items[0].Version < version)
			{
				throw new NoUpdateException(name);
			}
			return items;
		}

		/// <summary>
		/// The current version is passed as the known version except for Paper, which passes null.
		/// Meta-only types return after metadata and mapping. Otherwise the document's latest
		/// version, re-read after the metadata step, is downloaded whole. Failures mark the result
		/// failed, and the connection is always disconnected.
		/// </summary>
		private SyncItemInfo DoDownloadUpdate(VersionInfo current, AbstractListItem doc, bool forceContentUpdate)
		{
			Stopwatch stopwatch = Stopwatch.StartNew();
			DocumentInfo document = current.Document;
			SyncItemInfo syncItemInfo = DownloadUtils.CreateSyncItem(doc, document, SyncItemType.DOC);
			try
			{
				FilePartDownloader filePartDownloader = new FilePartDownloader(manager)
				{
					ForceFileRemoval = forceContentUpdate
				};
				syncItemInfo = filePartDownloader.downloadMetadata(doc, document, conn, isSample: false, (!document.Category.IsPaper) ? new long?(current.Version) : ((long?)null), forceContentUpdate);
				if (doc.ContentType.HasFlag(DocumentContentType.Audio) && !HasStoredAudioMapping(syncItemInfo))
				{
					EnsureAudioMapping(syncItemInfo);
				}
				if (ShouldDownloadMetaOnly(doc))
				{
					return syncItemInfo;
				}
				VersionInfo.getVersionInfo(syncItemInfo.ItemId, syncItemInfo.CurrentVersion);
				filePartDownloader.DownloadWholeItem(document.LatestVersion, conn);
			}
			catch (Exception ex)
			{
				handleDownloadException(ex, syncItemInfo, null, update: false, sample: false);
			}
			finally
			{
				conn.Disconnect();
				stopwatch.Stop();
			}
			return syncItemInfo;
		}

		/// <summary>
		/// Logs the error and marks the item failed with a localized message. Docs.remove runs only
		/// when outDir is set and update is false; the calls in this class pass null for outDir.
		/// </summary>
		private void handleDownloadException(Exception e, SyncItemInfo si, string outDir, bool update, bool sample)
		{
			Log.Warning(this, "downloadDocument {1} ({2}) error: {0}", e.Message, si?.ItemId, (si?.DocumentVersion != null) ? si.DocumentVersion.DocumentName : "?");
			if (si != null)
			{
				si.Status = SyncItemStatus.FAILED;
				// A sample error such as "Request forbidden." matches after lowercasing and shows
				// the expired-sample message instead.
				if (sample && e.Message != null && e.Message.ToLower().EndsWith(ErrMsgExpiredRequest))
				{
					si.ErrorMessage = StringResources.sample_download_err_date;
				}
				else
				{
					si.ErrorMessage = IoCContainer.Instance.Resolve<ILocalize>().GetExceptionMessage(e);
				}
			}
			if (!update && outDir != null)
			{
				Log.Verbose(this, "downloadDocument: removing docs from outdir={0}", outDir);
				Docs.remove(outDir);
			}
		}
	}
}
