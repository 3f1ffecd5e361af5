/*
 * Shape of one stored audio chapter: its owning audiobook, file position, local file and download
 * state, with mutators for deletion and download progress. Property changes can be observed
 * through INotifyPropertyChanged.
 */
using System;
using System.ComponentModel;
using Ralmetra.Mobile.Db.Models;
using Ralmetra.Mobile.Db.Publications.Models;
namespace Ralmetra.Mobile.Db.Audio.Models
{
	public interface IAudioChapter : IPersistedItem, INotifyPropertyChanged
	{
		Guid LocalId { get; }

		IAudiobook Audiobook { get; }

		int FileIndex { get; }

		string LocalFilePath { get; }

		bool IsDownloaded { get; }

		int DownloadProgress { get; }

		int TotalSeconds { get; }

		string Title { get; }

		long Size { get; }

		int Offset { get; }

		void MarkAsDeleted();

		void UpdateDownloadProgress(int progress);

		void MarkAsDownloaded();

		void TryUpdateActualDownload();
	}
}
