/*
 * Copies server list-item metadata into local version and document records and verifies downloaded
 * files against an expected hash. CreateVersionInfo builds a new version for a first download, and
 * UpdateVersion refreshes an existing one. Both pass through StoreUnlimitedData, which copies
 * audio fields and links ebooks with their audiobooks in both directions, and afterwards they ask
 * the synchrobooks service to connect the pair. CreateSyncItem builds a sync entry from the same
 * list item. CheckFileHash streams the file through the shared MD5 instance used by computeHash.
 */
using System;
using System.Diagnostics;
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Mobile.Common;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.IO;
using System.Security.Cryptography;
using System.IO;
using Ralmetra.Core.Utils.Encryption;
using Ralmetra.Mobile.IoC;
using Ralmetra.Mobile.AudioPlayer.Synchrobooks;

namespace Ralmetra.Reader.Sync
{
	/// <summary>
	/// Convenience methods and extensions for writing the Ralmetra data to the Synchronization DB
	/// </summary>
	public static class DownloadUtils
	{
		private const string LOG_TAG = "Download";

		private static string Tag = typeof(DownloadUtils).ToString();

		/// <summary>
		/// Returns false only when a synchronized audiobook names a linked ebook that has no local
		/// version; in every other case it returns true.
		/// </summary>
		internal static bool StoreUnlimitedData(this AbstractListItem doc, VersionInfo ver)
		{

			ver.IsUnlimited = doc.IsUnlimited;
			// Items that are not unlimited documents only get the IsUnlimited flag copied and
			// count as success.
			var unlimited = doc as UnlimitedDocumentListItem;
			if (unlimited == null)
			{
				return true;
			}

			ver.HasAudioSynchronized = unlimited.HasSyncedAudio;
			ver.AudioVoiceName = unlimited.AudioVoiceName;
			ver.AudioDuration = unlimited.AudioDuration;
			ver.IsArtificialVoice = unlimited.IsArtificialAudio;

			ver.SyncedAudioIsArtificial = unlimited.SyncedAudioIsArtificial;
			ver.SyncedAudioDuration = unlimited.SyncedAudioDuration;
			ver.SyncedAudioVoiceName = unlimited.SyncedAudioVoiceName;

			if (ver.IsSynchronizedAudio)
			{
				if (unlimited.LinkedEbookId.HasValue)
				{

					var ebookVersionInfo = VersionInfo.getLatestVersion(unlimited.LinkedEbookId.Value);
					ver.LinkedEbook = ebookVersionInfo;
					if (ver.LinkedEbook == null)
					{
						Log.Warning("DownloadUtils", string.Format("unable to find ebook id={0} linked with audiobook id={1}", unlimited.LinkedEbookId, unlimited.Id));
						return false;
					}
					else
					{ 
						// The ebook's back link is written only once this version has a positive
						// Id, and only if the ebook has no audiobook linked yet, so an existing
						// pairing is never replaced.
						if (ver.Id > 0)
						{
							if (!ebookVersionInfo.LinkedAudiobookVersionId.HasValue)
							{
								ebookVersionInfo.LinkedAudiobook = ver;
								ebookVersionInfo.HasAudioSynchronized = true;
								ebookVersionInfo.SyncedAudioDuration = ver.AudioDuration;
								ebookVersionInfo.SyncedAudioVoiceName = ver.AudioVoiceName;
								ebookVersionInfo.SyncedAudioIsArtificial = ver.IsArtificialVoice;
								ebookVersionInfo.save();
							}
						}
					}
				}
			}
			// This version keeps any audiobook link it already has. The audiobook's LinkedEbook is
			// overwritten whenever this version has a positive Id.
			if (unlimited.LinkedAudioId.HasValue)
			{
				var audioVersionInfo = VersionInfo.getLatestVersion(unlimited.LinkedAudioId.Value);
				if (audioVersionInfo != null)
				{
					if (!ver.LinkedAudiobookVersionId.HasValue)
					{
						ver.LinkedAudiobook = audioVersionInfo;
					}
					if (ver.Id > 0)
					{
						audioVersionInfo.LinkedEbook = ver;
						audioVersionInfo.save();
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Refreshes an existing version from the list item and resets AvailableVersion to 0. If
		/// StoreUnlimitedData fails, the version is returned without being saved.
		/// </summary>
		internal static VersionInfo UpdateVersion(AbstractListItem doc, VersionInfo ver, bool isSample)
		{
			var sw = Stopwatch.StartNew();
			try
			{
				ver.Description = doc.Description;
				ver.DocumentSize = doc.Size;
				ver.DownloadDate = DateTime.Now;
				ver.Version = doc.Version;
				ver.AvailableVersion = 0;
				ver.ContentType = (ContentType)doc.ContentType;
				ver.IssueName = doc.IssueName;
				ver.PublishDate = doc.PublishDate;

				var unlimited = doc as UnlimitedDocumentListItem;
				if (unlimited != null)
				{
					ver.CoverUrl = unlimited.CoverUrl;
				}

				// Captured before StoreUnlimitedData so that the connect call below runs only when
				// this update newly linked an audiobook to the epub.
				bool hadLinkedAudio = ver.LinkedAudiobookVersionId.HasValue;
				if (!StoreUnlimitedData(doc, ver))
				{
					return ver;
				}
				ver.save();
				
				if (ver.IsEpub && !hadLinkedAudio)
				{
					if (ver.LinkedAudiobookVersionId.HasValue)
					{
						IoCContainer.Instance.Resolve<ISynchrobooksService>().TryConnectEbookAndAudioContent(ver.DocumentId, ver.LinkedAudiobook.DocumentId, true);
					}
				}

				// For an audiobook whose stored path is a directory, any epub markers kept for
				// that path are cleared.
				var filePath = FileWorker.combinePaths(Config.Instance.DocumentFolder, ver.FileName);
				if (ver.ContentType == ContentType.Audiobook && FileWorker.DirectoryExists(filePath))
				{
					Config.Instance.ClearEpubMarkers(filePath);
				}

				// A full (non-sample) download removes the sample record for the same document and
				// version.
				if (!isSample)
				{
					SampleInfo.delete(ver.Document.Id, ver.Version, true);
				}

				return ver;
			}
			finally
			{
				sw.Stop();
			}
		}
		/// <summary>
		/// Creates the document record when di is null, and throws if the category is unknown.
		/// Paper categories get UpdatePolicy.Always and all others get Defer.
		/// </summary>
		internal static VersionInfo CreateVersionInfo(AbstractListItem doc, DocumentInfo di, string outDir, bool isSample)
		{
			var sw = Stopwatch.StartNew();
			if (di == null)
			{
				di = DocObjectsFactory.CreateDocumentInfo(doc.Id);
			}
			var cat = CategoryInfo.getById(doc.CategoryId);
			if (cat == null)
			{
				throw new Exception("Unknown category : " + doc.CategoryName + " [" + doc.CategoryId + "]");
			}
			di.Category = cat;

			di.Name = doc.Name;
			di.Author = doc.Publisher;
			di.UpdatePolicy = (int)(cat.IsPaper ? UpdatePolicy.Always : UpdatePolicy.Defer);
			var ver = DocObjectsFactory.CreateVersionInfo();
			ver.Version = doc.Version;
			ver.AvailableVersion = doc.Version;
			ver.DocumentSize = doc.Size;
			ver.DownloadDate = DateTime.Now;
			ver.FirstDownloadDate = DateTime.Now;
			ver.PublishDate = doc.PublishDate;
			ver.FileName = outDir;
			ver.Description = doc.Description;
			ver.IssueName = doc.IssueName;
			ver.IsSample = isSample;
			ver.ContentType = (ContentType)doc.ContentType;
			ver.IsUnlimited = doc.IsUnlimited;
			ver.TotalRalmetraPages = doc.RalmetraPageCount;
			var unlimited = doc as UnlimitedDocumentListItem;
			if (unlimited != null)
			{
				ver.CoverUrl = unlimited.CoverUrl;
			}

			// Audio linking is done before the version is added and saved; a failed link aborts
			// the operation before anything is saved.
			if (!StoreUnlimitedData(doc, ver))
			{
				throw new InvalidOperationException("failed to add audio version");
			}

			di.addVersion(ver);
			if (doc.IsDrm)
			{
				var Key = new EncryptionKey
				{
					iv = doc.DrmIv,
					key = doc.DrmKey
				};
				di.DrmKey = Key;
			}
			di.save();

			// The epub was downloaded after its audiobook. If the audiobook has no ebook link yet,
			// it is pointed at this version, and the reading position is synchronized.
			if (ver.IsEpub && ver.LinkedAudiobookVersionId != null)
			{
				var audio = ver.LinkedAudiobook;
				if (audio != null && audio.LinkedEbookVersionId == null)
				{
					audio.LinkedEbookVersionId = ver.Id;
					audio.save();
					IoCContainer.Instance.Resolve<ISynchrobooksService>().UpdateToLatestPositionAndPresentationMode(ver.Id, true);
				}
			}
			if (ver.IsAudio && ver.LinkedEbook != null)
			{
				//audiobook downloaded after epub
				var epub = ver.LinkedEbook;
				// The connect call is skipped when the epub already points at this audiobook
				// version.
				if (epub.LinkedAudiobookVersionId != ver.Id)
				{
					IoCContainer.Instance.Resolve<ISynchrobooksService>().TryConnectEbookAndAudioContent(epub.DocumentId, ver.DocumentId, false);
				}
			}

			if (!isSample)
			{
				// The third argument is true only for the book category.
				SampleInfo.delete(doc.Id, doc.Version, doc.CategoryId == CategoryInfo.Book.Id);
			}
			sw.Stop();
			return ver;
		}
		internal static SyncItemInfo CreateSyncItem(AbstractListItem doc, DocumentInfo di, SyncItemType type)
		{
			var syncItem = DocObjectsFactory.CreateSyncItemInfo();
			syncItem.CurrentVersion = doc.Version;
			syncItem.DownloadSize = doc.Size;
			syncItem.ItemType = type;
			syncItem.ItemId = doc.Id;
			// PreviousVersion stays null when there is no local document record yet.
			syncItem.PreviousVersion = di != null ? (long?)di.LatestVersion.Version : (long?)null;
			return syncItem;
		}

		static readonly HashAlgorithm hash = HashAlgorithm.Create("MD5");

		public static byte[] computeHash(Stream fs)
		{
			return hash.ComputeHash(fs);
		}

		/// <summary>
		/// Performs a hash check on a file - that is, checks if by any chance the downloaded file is corrupted.
		/// </summary>
		/// <param name="expectedHash">The expected hash.</param>
		/// <param name="filePath">The file path.</param>
		/// <returns></returns>
		internal static bool CheckFileHash(byte[] expectedHash, string filePath)
		{
			try
			{
				// A missing expected hash counts as a pass.
				if (expectedHash == null)
				{
					return true;//just in case the server will not return a file hash, we assume the file is fine...
				}
				byte[] hashBytes = null;
				using (var s = FileWorker.OpenRead(filePath))
				{
					hashBytes = computeHash(s);
				}
				// A length mismatch fails at once; otherwise bytes are compared in order, and the
				// first difference fails the check.
				if (hashBytes.Length != expectedHash.Length)
				{
					Log.Warning(LOG_TAG, "hash length does not match for {0}", filePath);
					return false;
				}
				for (int i = 0; i < hashBytes.Length; i++)
				{
					if (hashBytes[i] != expectedHash[i])
					{
						Log.Warning(LOG_TAG, "hash check failed for {0}", filePath);
						return false;
					}
				}
				return true;
			}
			catch (Exception e)
			{
				Log.Warning(LOG_TAG, "failed to perform hash check for {0}: {1}", filePath, e);
				return false;
			}
		}

	}
}
