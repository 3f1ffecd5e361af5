using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using Ralmetra.Core.Comm;
using Ralmetra.Core.Comm.Client;
using Ralmetra.Core.Comm.Client.Http;
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Comm.Data.Metadata;
using Ralmetra.Core.Comm.Packets.Requests;
using Ralmetra.Core.Utils.Diag;
using Ralmetra.Mobile.Sync.Extensions;
using Ralmetra.Reader.Db;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.IO;
using Ralmetra.Reader.Sync.Exceptions;

namespace Ralmetra.Reader.Sync
{
	/// <summary>
	/// Downloads one document for the sync manager: its metadata block (the files of a version,
	/// each either in the block's stream or as a link to its file) is stored as the version and its
	/// contents, then each content file is written to the version's folder, resumed from the bytes
	/// already there. The file states are reported through the manager.
	/// </summary>
	internal class FilePartDownloader
	{
		private readonly SyncManager manager;

		internal FilePartDownloader(SyncManager manager)
		{
			this.manager = manager;
		}

		/// <summary>
		/// Also told of every write of a content file (the content download queue's task).
		/// </summary>
		public StreamSaveProgress ProgressListener { get; set; }

		/// <summary>
		/// The stored content files are removed when the metadata is updated, so they are
		/// downloaded again.
		/// </summary>
		public bool ForceFileRemoval { get; set; }

		/// <summary>
		/// A sample comes whole from the sample service and is stored as a sample version.
		/// </summary>
		internal VersionInfo DownloadSample(AbstractListItem d)
		{
			var resp = SampleDownloaderFactory.Create().GetDocumentStream(d.Id, d.Version, Config.Instance.DeviceId, d.ContentType);
			string outDir = Docs.createDirectory();
			VersionInfo ver = DownloadUtils.CreateVersionInfo(d, DocumentInfo.getById(d.Id), outDir, isSample: true);
			ContentInfo content = ver.CreateContent();
			content.Filename = d.Id + (d.ContentType.HasFlag(DocumentContentType.Pdf) ? ".pdf" : d.ContentType.HasFlag(DocumentContentType.Mobi) ? ".mobi" : ".epub");
			content.Size = (int)resp.StreamLength;
			content.ContentType = (ContentType)d.ContentType;
			content.save();
			SaveContent(content, new FileMetadata(content.Filename, content.Size), resp.DataStream, content.Size);
			return ver;
		}

		/// <summary>
		/// Stores the document's version and its contents from the server's metadata block. An
		/// existing version is updated; a content whose file did not change keeps what was downloaded.
		/// </summary>
		internal SyncItemInfo downloadMetadata(AbstractListItem d, DocumentInfo localDoc, ICoreConnection conn, bool isSample, long? currentVersion, bool forceContentUpdate)
		{
			SyncItemInfo syncItem = DownloadUtils.CreateSyncItem(d, localDoc, SyncItemType.DOC);
			DocMetadata meta = conn.ReadDocumentMeta(PartsRequest(d.Id, d.Version, currentVersion ?? -1));
			VersionInfo ver = localDoc?.LatestVersion;
			if (ver == null || localDoc.IsCatalogueShortcut || localDoc.IsOrderedItem)
			{
				ver = DownloadUtils.CreateVersionInfo(d, localDoc, Docs.createDirectory(), isSample);
			}
			else
			{
				bool changed = ver.Version != d.Version;
				ver = DownloadUtils.UpdateVersion(d, ver, isSample);
				if (changed || ForceFileRemoval || forceContentUpdate)
				{
					RemoveContent(ver);
				}
			}

			int order = 0;
			foreach (FileMetadata file in meta.Items.Select(FileOf).Where(f => f != null && !f.Delete))
			{
				ContentInfo content = ver.GetContentByFilename(file.Name);
				if (content != null && content.HashEquals(file.FileHash) && content.Size == file.FileLength)
				{
					order++;
					continue;
				}

				if (content != null)
				{
					ver.DeleteContent(content);
				}

				content = ver.CreateContent();
				content.Filename = file.Name;
				content.Size = file.FileLength;
				content.MD5Hash = file.FileHash;
				content.ContentType = (ContentType)(file.FileType ?? d.ContentType);
				content.Order = order++;
				content.save();
			}

			syncItem.CurrVersionId = ver.Id;
			syncItem.CurrentVersion = ver.Version;
			syncItem.Status = SyncItemStatus.OK;
			return syncItem;
		}

		internal void DownloadWholeItem(VersionInfo ver, ICoreConnection conn)
		{
			foreach (ContentInfo content in ver.GetContent().Where(c => !c.IsDownloaded).ToList())
			{
				downloadIssuePart(content, conn);
			}
		}

		/// <summary>
		/// Downloads one content file: the metadata block is asked again, and the file is read
		/// after the block in its stream or from its link, from the byte where the stored file ends.
		/// </summary>
		internal void downloadIssuePart(ContentInfo content, ICoreConnection conn)
		{
			VersionInfo ver = content.Version;
			var stream = conn.GetDocumentPart(PartsRequest(ver.DocumentId, ver.Version, -1));
			using (var reader = new BinaryReader(stream.DataStream))
			{
				var meta = (DocMetadata)MetadataReader.read(reader, 9);
				foreach (AbstractItemData item in meta.Items)
				{
					FileMetadata file = FileOf(item);
					if (file == null || file.Name != content.Filename)
					{
						if (item is FileMetadata inline)
						{
							reader.BaseStream.CopyTo(Stream.Null, inline.FileLength);
						}

						continue;
					}

					if (item is UrlContentRef link)
					{
						DownloadLink(content, file, link.Url);
					}
					else
					{
						SaveContent(content, file, reader.BaseStream, file.FileLength);
					}

					return;
				}
			}

			throw new FileNotFoundException("no file " + content.Filename + " in document " + ver.DocumentId);
		}

		private void DownloadLink(ContentInfo content, FileMetadata file, string url)
		{
			int from = ExistingLength(content);
			using (var client = new HttpClient())
			using (var request = new HttpRequestMessage(HttpMethod.Get, url))
			{
				if (from > 0)
				{
					request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(from, null);
				}

				using (var response = client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).Result)
				{
					response.EnsureSuccessStatusCode();
					if (response.StatusCode != System.Net.HttpStatusCode.PartialContent)
					{
						from = 0;
					}

					using (var body = response.Content.ReadAsStreamAsync().Result)
					{
						SaveContent(content, file, body, file.FileLength - from, from);
					}
				}
			}
		}

		/// <summary>
		/// Writes length bytes to the content's file (appended after from bytes already there),
		/// then checks its hash; the downloaded size is stored after each chunk so a broken
		/// download resumes.
		/// </summary>
		private void SaveContent(ContentInfo content, FileMetadata file, Stream input, int length, int from = 0)
		{
			string dest = Docs.GetContentAbsolutePath(content.Version.FileName, content.Filename);
			manager.FireEvent(SyncState.FileDownloadStarted, file);
			var progress = new Progress(this, content, from);
			try
			{
				Docs.saveDocument(dest, input, (uint)length, progress, from > 0, true);
			}
			catch (Exception e)
			{
				manager.FireEvent(SyncState.FileDownloadFailed, e);
				throw;
			}

			if (progress.Cancelled)
			{
				manager.FireEvent(SyncState.FileDownloadCancelled);
				throw new UserCancelledException();
			}

			if (!DownloadUtils.CheckFileHash(content.MD5Hash, dest))
			{
				content.DownloadedSize = 0;
				content.save();
				FileWorker.Delete(dest);
				var e = new InvalidDataException("damaged file " + content.Filename);
				manager.FireEvent(SyncState.FileDownloadFailed, e);
				throw e;
			}

			manager.FireEvent(SyncState.FileDownloaded);
		}

		private static int ExistingLength(ContentInfo content)
		{
			string path = Docs.GetContentAbsolutePath(content.Version.FileName, content.Filename);
			return FileWorker.Exists(path) ? (int)Math.Min(FileWorker.GetFileLength(path), content.DownloadedSize) : 0;
		}

		private void RemoveContent(VersionInfo ver)
		{
			foreach (ContentInfo content in ver.GetContent())
			{
				if (Docs.Exists(content))
				{
					Docs.Delete(content);
				}
			}

			ver.ClearContent();
		}

		private static FileMetadata FileOf(AbstractItemData item) => item as FileMetadata ?? (item as UrlContentRef)?.FileMeta;

		private static DocPartsRequest PartsRequest(long documentId, long version, long currentVersion)
		{
			var request = new DocPartsRequest
			{
				DocumentId = documentId,
				RequestedVersion = version,
				CurrentVersion = currentVersion,
				GetMiniature = false,
				MetadataOnly = false
			};
			request.AddWholePart();
			return request;
		}

		/// <summary>
		/// Stores the downloaded size, reports each chunk through the manager and hands the write on
		/// to the progress listener, whose answer can stop the write.
		/// </summary>
		private sealed class Progress : StreamSaveProgress
		{
			private readonly FilePartDownloader owner;
			private readonly ContentInfo content;
			private readonly int from;

			public Progress(FilePartDownloader owner, ContentInfo content, int from)
			{
				this.owner = owner;
				this.content = content;
				this.from = from;
			}

			public bool Cancelled { get; private set; }

			public override bool OnWriteStarted(int currLen)
			{
				content.DownloadedSize = from;
				return Cancelled = owner.ProgressListener?.OnWriteStarted(currLen) ?? false;
			}

			public override bool OnBytesWritten(int count)
			{
				content.DownloadedSize += count;
				content.save();
				owner.manager.FireEvent(SyncState.FileChunkDownloaded, count);
				return Cancelled = owner.ProgressListener?.OnBytesWritten(count) ?? false;
			}

			public override void OnWriteFailure(Exception reason)
			{
				Log.Warning(this, "download of {0} failed: {1}", content.Filename, reason);
				owner.ProgressListener?.OnWriteFailure(reason);
			}

			public override void OnWriteEnded()
			{
				owner.ProgressListener?.OnWriteEnded();
			}

			public override void OnSaveCommited()
			{
				content.save();
				owner.ProgressListener?.OnSaveCommited();
			}
		}
	}
}
