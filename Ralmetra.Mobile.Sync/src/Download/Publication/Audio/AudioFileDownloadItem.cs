/*
 * Models one audio chapter file as a download item that carries the audiobook ids, file index,
 * size, priority and retry count. An item built straight from a chapter has no resolver, so its
 * source is the local destination path as a file URI. An item given a resolver function fetches
 * its remote URI and size on first need, through a lazy value that blocks on the async resolver.
 * The factory methods copy an existing item, optionally changing its priority or attaching a
 * resolver, and every copy gets its own fresh lazy value. Equality and hashing use only the local
 * id, the audiobook remote id and the file index.
 */
using Daltevan.DownloadManager;
using Ralmetra.Mobile.Db.Audio.Models;
using Optional;
using Optional.Unsafe;
using System;
using System.Threading.Tasks;
using Ralmetra.Mobile.Sync.Extensions;

namespace Ralmetra.Mobile.Sync.Download.Publication.Audio
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public class AudioFileDownloadItem : DownloadItem, IPriorityDownloadItem<int>
    {
        /// <summary>
        /// Resolver that takes this item and returns an async factory for its download info; it is
        /// None for items created directly from a chapter.
        /// </summary>
        private Option<Func<AudioFileDownloadItem, Func<Task<Option<FileDownloadInfo>>>>> _fileDownloadInfoFunc;

        /// <summary>
        /// Starting retry count for items built from a chapter; copies keep the other item's
        /// current count instead.
        /// </summary>
        private const int DefaultRetryLimit = 3;
        private const int HashFactor = 397;

        private readonly object _downloadInfoSync = new object();
        private long _size;
        /// <summary>
        /// Evaluated at most once per instance, so the resolver runs at most once per item even if
        /// it yields None.
        /// </summary>
        private readonly Lazy<Option<FileDownloadInfo>> _downloadInfo;
        /// <summary>
        /// When set, SourceUri returns it without ever invoking the resolver.
        /// </summary>
        private Option<Uri> _sourceUri = Option.None<Uri>();

        public static AudioFileDownloadItem Create(IAudioChapter dto, AudioDownloadPriority downloadPriority)
        {
            return Create(dto, (int)downloadPriority);
        }

        private static AudioFileDownloadItem Create(IAudioChapter dto, int priority = 0)
        {
            return new AudioFileDownloadItem(dto, dto.GetAbsoluteFilePath(), priority);
        }

        public static AudioFileDownloadItem Create(AudioFileDownloadItem item)
        {
            return new AudioFileDownloadItem(item);
        }

        public static AudioFileDownloadItem Create(AudioFileDownloadItem item, int priority)
        {
            return new AudioFileDownloadItem(item, priority);
        }

        public static AudioFileDownloadItem Create(AudioFileDownloadItem item, AudioDownloadPriority priority)
        {
            return new AudioFileDownloadItem(item, (int)priority);
        }

        public static AudioFileDownloadItem Create(AudioFileDownloadItem item,
            Func<AudioFileDownloadItem, Func<Task<Option<FileDownloadInfo>>>> fileDownloadInfoFunc)
        {
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            if (fileDownloadInfoFunc == null)
            {
                throw new ArgumentNullException(nameof(fileDownloadInfoFunc));
            }
            return new AudioFileDownloadItem(item, fileDownloadInfoFunc);
        }

        private AudioFileDownloadItem(IAudioChapter dto, string filePath, int priority)
            : this(dto, filePath, priority, Option.None<Func<AudioFileDownloadItem, Func<Task<Option<FileDownloadInfo>>>>>())
        {
        }

        private AudioFileDownloadItem(IAudioChapter dto, string filePath, int priority,
            Option<Func<AudioFileDownloadItem, Func<Task<Option<FileDownloadInfo>>>>> fileDownloadInfoFunc)
            : base(dto.LocalId)
        {
            if (dto == null)
            {
                throw new ArgumentNullException(nameof(dto));
            }

            if (filePath == null)
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            DestinationFileName = filePath;
            AudiobookRemoteId = dto.Audiobook.RemoteId;
            AudiobookLocalId = dto.Audiobook.LocalId;
            FileIndex = dto.FileIndex;
            _fileDownloadInfoFunc = fileDownloadInfoFunc;
            RequireNotification = true;
            // A chapter size of zero is treated by the Size getter as unknown and triggers
            // resolution on first read.
            Size = dto.Size;
            Priority = priority;
            RetryLeft = DefaultRetryLimit;
            _downloadInfo = new Lazy<Option<FileDownloadInfo>>(GetDownloadInfo);

            fileDownloadInfoFunc.MatchNone(() =>
            {
                _sourceUri = new Uri("file://" + filePath).Some();
            });
        }

        private AudioFileDownloadItem(AudioFileDownloadItem other, int priority)
            : this(other)
        {
            this.Priority = priority;
        }

        private AudioFileDownloadItem(AudioFileDownloadItem other)
            : base(other.LocalId)
        {
            AudiobookRemoteId = other.AudiobookRemoteId;
            AudiobookLocalId = other.AudiobookLocalId;
            FileIndex = other.FileIndex;
            _fileDownloadInfoFunc = other._fileDownloadInfoFunc;
            RequireNotification = other.RequireNotification;
            Size = other.Size;
            Priority = other.Priority;
            DestinationFileName = other.DestinationFileName;
            RetryLeft = other.RetryLeft;
            _sourceUri = other._sourceUri;
            _downloadInfo = new Lazy<Option<FileDownloadInfo>>(GetDownloadInfo);
        }

        /// <summary>
        /// The source URI is not copied here and stays None, so SourceUri must go through the newly
        /// attached resolver.
        /// </summary>
        private AudioFileDownloadItem(AudioFileDownloadItem other, Func<AudioFileDownloadItem, Func<Task<Option<FileDownloadInfo>>>> fileDownloadInfoFunc)
            : base(other.LocalId)
        {
            AudiobookRemoteId = other.AudiobookRemoteId;
            AudiobookLocalId = other.AudiobookLocalId;
            FileIndex = other.FileIndex;
            _fileDownloadInfoFunc = fileDownloadInfoFunc.Some();
            RequireNotification = other.RequireNotification;
            Size = other.Size;
            Priority = other.Priority;
            DestinationFileName = other.DestinationFileName;
            RetryLeft = other.RetryLeft;
            _downloadInfo = new Lazy<Option<FileDownloadInfo>>(GetDownloadInfo);
        }

        public long AudiobookRemoteId { get; }

        public Guid AudiobookLocalId { get; }

        public int FileIndex { get; }

        public long Size
        {
            get
            {
                // Zero means unknown, so the first read forces the lazy lookup. If the resolver is
                // absent or returns None, size stays 0 and later reads hit the cached lazy result
                // again without calling the resolver.
                if (_size == 0)
                {
                    _size = _downloadInfo.Value.Map(x => x.Size).ValueOr(0);
                }

                return _size;
            }
            set { _size = value; }
        }

        public bool RequireNotification { get; set; }

        public int RetryLeft { get; set; }

        public override object Clone()
        {
            return new AudioFileDownloadItem(this);
        }

        /// <summary>
        /// Items without a stored source resolve it lazily; ValueOrFailure throws if there is no
        /// resolver or it produced None.
        /// </summary>
        public override Uri SourceUri =>
            _sourceUri.ValueOr(() => _downloadInfo.Value.Map(info => info.Uri).ValueOrFailure());

        public int Priority { get; }

        public override string DestinationFileName { get; }

        public bool HasSourceUri => _sourceUri.HasValue;

        /// <summary>
        /// FlatMap gives None when there is no resolver. Otherwise it calls the outer function with
        /// this item, invokes the returned factory and blocks the calling thread until the task
        /// finishes, under this instance's lock.
        /// </summary>
        private Option<FileDownloadInfo> GetDownloadInfo()
        {
            return _fileDownloadInfoFunc.FlatMap(downloadInfoFunc =>
            {
                lock (_downloadInfoSync)
                {
                    return downloadInfoFunc(this)().GetAwaiter().GetResult();
                }
            });
        }

        /// <summary>
        /// Priority, size, retry count and destination are ignored, so a copy with a different
        /// priority still equals its source.
        /// </summary>
        protected bool Equals(AudioFileDownloadItem other)
        {
            return LocalId.Equals(other.LocalId)
               && AudiobookRemoteId.Equals(other.AudiobookRemoteId)
               && FileIndex == other.FileIndex;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((AudioFileDownloadItem)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiplications by 397 wrap around instead of throwing on
            // overflow.
            unchecked
            {
                int hashCode = LocalId.GetHashCode();
                hashCode = (hashCode * HashFactor) ^ AudiobookRemoteId.GetHashCode();
                hashCode = (hashCode * HashFactor) ^ FileIndex;

                return hashCode;
            }
        }

        public static bool operator ==(AudioFileDownloadItem x, AudioFileDownloadItem y)
        {
            // The static object.Equals makes two nulls equal and one null unequal, otherwise it
            // dispatches to the virtual Equals.
            return Equals(x, y);
        }

        public static bool operator !=(AudioFileDownloadItem x, AudioFileDownloadItem y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Resolved remote location and byte size for one file; Size feeds the item's Size getter
        /// when the stored size is zero.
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
