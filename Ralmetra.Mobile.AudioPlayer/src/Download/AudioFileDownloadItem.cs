/*
 * Wraps an AudioTocDto as a prioritized entry for the download manager. Progress and downloaded
 * state are read and written straight through to the DTO, while queue membership and the
 * notification flag live on the item itself. The source URI and size can be resolved lazily.
 * Without an info function, the constructor sets a file URI built from the destination path. With
 * one, the first read of SourceUri, or of Size while it is zero, calls the function under a lock
 * and caches a non-null result. Equality and hashing use only the four identifiers.
 */
using System;
using System.Threading.Tasks;
using Daltevan.DownloadManager;
using Ralmetra.Mobile.AudioPlayer.TableOfContent;

namespace Ralmetra.Mobile.AudioPlayer.Download
{
    public class AudioFileDownloadItem : IPriorityDownloadItem<int>
    {
        private readonly AudioTocDto _dto;
        /// <summary>
        /// Zero stands for an unknown size; the Size getter then falls back to the resolved
        /// download info.
        /// </summary>
        private long _size;
        private Uri _sourceUri;
        private FileDownloadInfo _downloadInfo;

        public AudioTocDto Dto => _dto;

        public long Id => _dto.Id;
        public long EpubId => _dto.DocumentId;
        public long AudioBookId => _dto.AudioBookId;
        public int FileIndex => _dto.FileIndex;
        public long Size
        {
            get
            {
                // A nonzero size never consults the download info. With dto.Size 0 and info
                // reporting 5000, the first read stores 5000 and later reads skip the lookup. If
                // the info also reports 0, every read looks it up again, which may block on the
                // info function.
                if (_size == 0 && DownloadInfo != null)
                {
                    _size = DownloadInfo.Size;
                }

                return _size;
            }

            set => _size = value;
        }

        public int DownloadProgress
        {
            get => _dto.DownloadProgress;
            set => _dto.DownloadProgress = value;
        }

        public bool IsDownloaded
        {
            get => _dto.IsDownloaded;
            set => _dto.IsDownloaded = value;
        }

        public bool IsInDownloadQueue { get; set; }

        public bool RequireNotification { get; set; }

        public Func<Task<FileDownloadInfo>> FileDownloadInfoFunc { get; }

        /// <summary>
        /// The priority is fixed for the item's lifetime. When no function is given, filePath
        /// serves as both destination and source.
        /// </summary>
        public AudioFileDownloadItem(AudioTocDto dto, string filePath, int priority, Func<Task<FileDownloadInfo>> fileDownloadInfoFunc = null)
        {
            _dto = dto;
            FileDownloadInfoFunc = fileDownloadInfoFunc;
            RequireNotification = true;
            // Goes through the setter; a zero from the DTO leaves the size to be resolved later
            // from the download info.
            Size = dto.Size;
            Priority = priority;
            DestinationFileName = filePath;
            if (fileDownloadInfoFunc == null)
            {
                SourceUri = new Uri("file://" + filePath);
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var other = obj as AudioFileDownloadItem;

            if (other == null)
            {
                return false;
            }

            // Priority, destination, progress and flags are ignored, so two items for the same
            // file at different priorities compare equal.
            return Id == other.Id && EpubId == other.EpubId && AudioBookId == other.AudioBookId && FileIndex == other.FileIndex;
        }

        public override int GetHashCode()
        {
            // XOR of the same four fields Equals compares, so equal items always share a hash.
            return Id.GetHashCode() ^ EpubId.GetHashCode() ^ AudioBookId.GetHashCode() ^ FileIndex.GetHashCode();
        }

        /// <summary>
        /// The clone gets the same DTO, path, priority and function, but not the cached download
        /// info or a looked-up source URI. A clone with a function calls it again when needed.
        /// </summary>
        public object Clone()
        {
            return new AudioFileDownloadItem(Dto, DestinationFileName, Priority, FileDownloadInfoFunc)
            {
                Size = Size,
                IsInDownloadQueue = IsInDownloadQueue,
                IsDownloaded = IsDownloaded,
                DownloadProgress = DownloadProgress,
                RequireNotification = RequireNotification
            };
        }

        #region IFileDownloadItem

        public Uri SourceUri
        {
            get
            {
                // A null from DownloadInfo is not remembered, so the next read tries the lookup
                // again.
                var uri = _sourceUri;

                if (uri != null)
                {
                    return uri;
                }

                _sourceUri = DownloadInfo?.Uri;

                return _sourceUri;
            }
            protected set => _sourceUri = value;
        }

        #endregion

        #region IDownloadItem

        public int Priority { get; }
        public string DestinationFileName { get; }

        /// <summary>
        /// Checks only the stored field and never triggers the lookup, unlike reading SourceUri.
        /// </summary>
        public bool HasSourceUri => _sourceUri != null;

        protected FileDownloadInfo DownloadInfo
        {
            // Skips the lock once a value is cached; only a missing value goes through
            // GetDownloadInfo.
            get => _downloadInfo ?? GetDownloadInfo();
            set => _downloadInfo = value;
        }

        private readonly object _downloadInfoSync = new object();

        /// <summary>
        /// Double-checked locking means concurrent first readers share one call to the function.
        /// Callers block synchronously until its task completes.
        /// </summary>
        private FileDownloadInfo GetDownloadInfo()
        {
            if (FileDownloadInfoFunc == null)
            {
                return null;
            }

            lock (_downloadInfoSync)
            {
                if (_downloadInfo != null)
                {
                    return _downloadInfo;
                }

                // If the task faults, Result throws an AggregateException and nothing is cached.
                _downloadInfo = FileDownloadInfoFunc().Result;

                return _downloadInfo;
            }
        }

        #endregion

        /// <summary>
        /// Immutable pair of the resolved source URI and file size returned by the info function.
        /// </summary>
        public class FileDownloadInfo
        {
            public FileDownloadInfo(Uri uri, long size)
            {
                Uri = uri;
                Size = size;
            }

            public Uri Uri { get; }
            public long Size { get; }
        }

    }
}
