/*
 * Relays the download lifecycle of one document and its files to event subscribers, keeping the
 * current document, the current file and a running byte count as shared state. The caller is
 * expected to call startDownload first. Then, for each file, it calls startFileDownload,
 * fileChunkDownloaded once per chunk, and fileDownloaded. It finishes with documentDownloaded.
 * Each event builds fresh argument objects from the current state, so whatever is current at the
 * moment of raising is what subscribers see.
 */
using System;
using Ralmetra.Core.Comm.Data.ListItems;
using Ralmetra.Core.Comm.Data.Metadata;

namespace Ralmetra.Reader.Sync
{
	/// <summary>
	/// Note: When using this object, after successfully and/or finally performing one of the events, the entire object should be discarded.
	/// </summary>
	class DocumentDownloadNotification : IDownloadProgressEventProvider
	{
		public event Action<DocumentDownloadEventArgs> OnDocumentDownloadStarted;
		public event Action<FileDownloadEventArgs> OnFileDownloadStarted;
		public event Action<FileDownloadEventArgs, int> OnFileDownloadProgress;
		public event Action<FileDownloadEventArgs> OnFileDownloaded;
		public event Action<FileDownloadEventArgs, Exception, int> OnFileDownloadFailed;
		public event Action<FileDownloadEventArgs, int> OnFileDownloadCancelled;
		public event Action<DocumentDownloadEventArgs, Exception> OnDocumentDownloadFailed;
		public event Action<DocumentDownloadEventArgs> OnDocumentDownloadCancelled;
		public event Action<DocumentDownloadEventArgs> OnDocumentDownloaded;

		private AbstractListItem currentDocument;
		private FileMetadata currentFile;
		/// <summary>
		/// Running byte total for the current file only, reset to zero by startFileDownload; chunks
		/// of 4096 and then 1000 bytes report progress values of 4096 and then 5096.
		/// </summary>
		private int readSoFar;

		internal void startDownload(AbstractListItem item)
		{
			currentDocument = item;
			if (OnDocumentDownloadStarted != null)
			{
				OnDocumentDownloadStarted(createDocumentArgs());
			}
		}
		/// <summary>
		/// Reads currentDocument directly, so raising any document event before startDownload has
		/// set it would throw.
		/// </summary>
		private DocumentDownloadEventArgs createDocumentArgs()
		{
			return new DocumentDownloadEventArgs
			{
				ContentType = currentDocument.ContentType,
				Id = currentDocument.Id,
				Name = currentDocument.Name,
				Size = currentDocument.Size,
				Version = currentDocument.Version,
			};
		}

		internal void startFileDownload(FileMetadata file)
		{
			currentFile = file;
			readSoFar = 0;
			if (OnFileDownloadStarted != null)
			{
				OnFileDownloadStarted(createFileEventArgs());
			}
		}
		private FileDownloadEventArgs createFileEventArgs()
		{
			return new FileDownloadEventArgs
			{
				Name = currentFile.Name,
				Size = currentFile.Length
			};
		}

		/// <summary>
		/// Subscribers receive the cumulative total rather than the chunk size; startFileDownload
		/// must come first because the event arguments read currentFile.
		/// </summary>
		internal void fileChunkDownloaded(int bytesRead)
		{
			readSoFar += bytesRead;
			if (OnFileDownloadProgress != null)
			{
				OnFileDownloadProgress(createFileEventArgs(), readSoFar);
			}
		}

		internal void fileDownloaded()
		{
			if (OnFileDownloaded != null)
			{
				OnFileDownloaded(createFileEventArgs());
			}
		}
		/// <summary>
		/// Raises the file failure and then the document failure, with the bytes read so far. The
		/// null checks let this run even if no file or document has been started yet, in which case
		/// that event is skipped.
		/// </summary>
		internal void fileDownloadFailed(Exception e)
		{
			if (OnFileDownloadFailed != null && currentFile != null)
			{
				OnFileDownloadFailed(createFileEventArgs(), e, readSoFar);
			}
			if (OnDocumentDownloadFailed != null && currentDocument != null)
			{
				OnDocumentDownloadFailed(createDocumentArgs(), e);
			}
		}
		/// <summary>
		/// Mirrors fileDownloadFailed: it raises the file event with the partial byte count, then
		/// the document event, and skips either one if its target was never set.
		/// </summary>
		internal void fileDownloadCancelled()
		{
			if (OnFileDownloadCancelled != null && currentFile != null)
			{
				OnFileDownloadCancelled(createFileEventArgs(), readSoFar);
			}
			if (OnDocumentDownloadCancelled != null && currentDocument != null)
			{
				OnDocumentDownloadCancelled(createDocumentArgs());
			}
		}

		internal void documentDownloaded()
		{
			if (OnDocumentDownloaded != null)
			{
				OnDocumentDownloaded(createDocumentArgs());
			}
		}
	}
}
