/*
 * Persists one audio file of an audiobook publication in Realm: its index, local path, title,
 * size, offset, duration and download state. Once the object is managed, every property reads and
 * writes through Realm's GetValue and SetValue. Before that, each uses a private field and raises
 * its own change notice, so a chapter can be filled in before it is added. The download methods
 * keep DownloadProgress and IsDownloaded in step, either directly or from the byte count reported
 * by the resolved publication file service.
 */
using System;
using Ralmetra.Core.Utils.Client.Extensions;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;
using Ralmetra.Mobile.IoC;
using Optional;
using PropertyChanged;
using Realms;
using IPublicationFileService = Ralmetra.Mobile.Db.Publications.IPublicationFileService;

namespace Ralmetra.Mobile.Db.Audio.Models
{
    /// <summary>
    /// Preserve keeps all members, including the parameterless constructor Realm needs, from being
    /// removed by the linker.
    /// </summary>
    [Preserve(AllMembers = true)]
    class AudioChapter : RealmObject, IAudioChapter
    {
        /// <summary>
        /// An unmanaged chapter gets a fresh Guid string as its primary key, so each new instance
        /// is unique before it is added.
        /// </summary>
        string id = Guid.NewGuid().ToString();
        /// <summary>
        /// Caches the parsed LocalIdValue; none or Guid.Empty means it has not been parsed yet.
        /// </summary>
        Option<Guid> _localId= Option.None<Guid>();

        /// <summary>
        /// DoNotNotify stops PropertyChanged weaving from adding notifications, because each setter
        /// raises its own in the unmanaged branch.
        /// </summary>
        [PrimaryKey, DoNotNotify]
        public string LocalIdValue
        {
            get => IsManaged ? (string)GetValue(nameof(LocalIdValue)) : id;

            set
            {
                if (IsManaged)
                    SetValueUnique(nameof(LocalIdValue), value);
                else
                {
                    id = value;
                    RaisePropertyChanged(nameof(LocalIdValue));
                }
            }
        }

        public Guid LocalId
        {
            get
            {
                // Parsing is retried on every read while the cache holds none or Guid.Empty. A
                // null LocalIdValue gives Guid.Empty, and a string that is not a Guid makes
                // Guid.Parse throw. Example: while LocalIdValue is null the result is Guid.Empty;
                // once it is set, a later read parses and caches it.
                if (_localId.ValueOr(Guid.Empty) == Guid.Empty)
                    _localId = LocalIdValue.SomeNotNull().Map(Guid.Parse);
                return _localId.ValueOr(Guid.Empty);
            }
        }

        Publication publication;

        [DoNotNotify]
        public Publication PublicationValue
        {
            // Realm handles links as RealmObjectBase, so the value is cast through that type in
            // both directions.
            get => IsManaged ? ((Publication)(RealmObjectBase)GetValue(nameof(PublicationValue))) : publication;

            set
            {
                if (IsManaged)
                    SetValue(nameof(PublicationValue), (RealmObjectBase)value);
                else
                {
                    publication = value;
                    RaisePropertyChanged(nameof(PublicationValue));
                }
            }
        }

        /// <summary>
        /// Returns the same object as PublicationValue, typed as IAudiobook; OnPropertyChanged
        /// forwards change notices to this property.
        /// </summary>
        public IAudiobook Audiobook => PublicationValue;

        int fileIndex;

        /// <summary>
        /// Indexed makes Realm keep an index on FileIndex for queries by it.
        /// </summary>
        [Indexed, DoNotNotify]
        public int FileIndex
        {
            get => IsManaged ? ((int)GetValue(nameof(FileIndex))) : fileIndex;

            set
            {
                if (IsManaged)
                    SetValue(nameof(FileIndex), value);
                else
                {
                    fileIndex = value;
                    RaisePropertyChanged(nameof(FileIndex));
                }
            }
        }

        string localFilePath;

        /// <summary>
        /// Required makes the stored string non-nullable in the Realm schema.
        /// </summary>
        [Required, DoNotNotify]
        public string LocalFilePath
        {
            get => IsManaged ? ((string)GetValue(nameof(LocalFilePath))) : localFilePath;

            set
            {
                if (IsManaged)
                    SetValue(nameof(LocalFilePath), value);
                else
                {
                    localFilePath = value;
                    RaisePropertyChanged(nameof(LocalFilePath));
                }
            }
        }

        bool isDownloaded;

        [DoNotNotify]
        public bool IsDownloaded
        {
            get => IsManaged ? ((bool)GetValue(nameof(IsDownloaded))) : isDownloaded;

            set
            {
                if (IsManaged)
                    SetValue(nameof(IsDownloaded), value);
                else
                {
                    isDownloaded = value;
                    RaisePropertyChanged(nameof(IsDownloaded));
                }
            }
        }

        int downloadProgress;

        [DoNotNotify]
        public int DownloadProgress
        {
            get => IsManaged ? ((int)GetValue(nameof(DownloadProgress))) : downloadProgress;

            set
            {
                if (IsManaged)
                    SetValue(nameof(DownloadProgress), value);
                else
                {
                    downloadProgress = value;
                    RaisePropertyChanged(nameof(DownloadProgress));
                }
            }
        }

        int totalSeconds;

        [DoNotNotify]
        public int TotalSeconds
        {
            get => IsManaged ? ((int)GetValue(nameof(TotalSeconds))) : totalSeconds;

            set
            {
                if (IsManaged)
                    SetValue(nameof(TotalSeconds), value);
                else
                {
                    totalSeconds = value;
                    RaisePropertyChanged(nameof(TotalSeconds));
                }
            }
        }

        string title;
        
        [DoNotNotify]
        public string Title
        {
            get => IsManaged ? ((string)GetValue(nameof(Title))) : title;

            set
            {
                if (IsManaged)
                    SetValue(nameof(Title), value);
                else
                {
                    title = value;
                    RaisePropertyChanged(nameof(Title));
                }
            }
        }

        long size; 
        
        [DoNotNotify]
        public long Size
        {
            get => IsManaged ? ((long)GetValue(nameof(Size))) : size;

            set
            {
                if (IsManaged)
                    SetValue(nameof(Size), value);
                else
                {
                    size = value;
                    RaisePropertyChanged(nameof(Size));
                }
            }
        }

        int offset;

        [DoNotNotify]
        public int Offset
        {
            get => IsManaged ? ((int)GetValue(nameof(Offset))) : offset;

            set
            {
                if (IsManaged)
                    SetValue(nameof(Offset), value);
                else
                {
                    offset = value;
                    RaisePropertyChanged(nameof(Offset));
                }
            }
        }

        [Preserve]
        public AudioChapter()
        {
        }

        public void MarkAsDeleted()
        {
            // Resets only the download state; the file path and other metadata are kept.
            this.Write(() =>
            {
                IsDownloaded = false;
                DownloadProgress = 0;
            });
        }

        public void UpdateDownloadProgress(int progress)
        {
            // Values above 100 are stored as 100 (130 becomes 100); lower values, negatives
            // included, are stored as given.
            this.Write(() => DownloadProgress = Math.Min(progress, 100));
        }

        public void MarkAsDownloaded()
        {
            // Sets directly the two values that TryUpdateActualDownload otherwise derives from the
            // byte count.
            this.Write(() =>
            {
                UpdateDownloadProgress(100);
                IsDownloaded = true;
            });
        }

        public void TryUpdateActualDownload()
        {
            this.Write(() =>
            {
                // The file service is resolved from the global container on each call.
                var publicationFileService = IoCContainer.Instance.Resolve<IPublicationFileService>();
                // When the service reports only temporary data, progress and IsDownloaded are left
                // unchanged.
                if (publicationFileService.HasTemporaryDataOnly(this))
                    return;

                // Divides downloaded bytes by Size, scales to a percent, floors it and caps it at
                // 100; IsDownloaded becomes true only at exactly 100. Examples: 750 of 1000 bytes
                // gives 75, not downloaded; 999 of 1000 gives 99.9, floored to 99, not downloaded;
                // 1200 of 1000 gives 120, capped to 100, downloaded.
                var downloadProcent = (int)Math.Floor(((double)publicationFileService.GetDownloadedBytes((IAudioChapter)this)).SafeDivide(Size) * 100);
                DownloadProgress = Math.Min(100, downloadProcent);
                IsDownloaded = DownloadProgress == 100;
            });
        }

        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);
            // Audiobook has no setter of its own, so a change to PublicationValue also raises a
            // notice for Audiobook to keep its listeners current.
            if (propertyName == nameof(PublicationValue))
                RaisePropertyChanged(nameof(Audiobook));
        }
    }
}
