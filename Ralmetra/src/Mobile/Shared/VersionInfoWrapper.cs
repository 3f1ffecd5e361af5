/*
 * Presents a stored VersionInfo record as IVersionInfo, mostly by forwarding each property to the
 * wrapped record and writing setters back to it. On top of that it derives values such as
 * IsArtificialVoice, CanBeOpened, CanBeMarkAsRead and CanUserRatingDialogBeShown. It also links
 * ebooks and audiobooks to each other and saves the rating-dialog flag through a repository
 * resolved from the IoC container. A few properties live only on the wrapper and are not stored in
 * the record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daltevan.DownloadManager;
using Ralmetra.Mobile.AudioPlayer.AudioContent;
using Ralmetra.Mobile.AudioPlayer.Download;
using Ralmetra.Mobile.AudioPlayer.Exceptions;
using Ralmetra.Mobile.AudioPlayer.TableOfContent;
using Ralmetra.Mobile.Common;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Mobile.Common.Reporting;
using Ralmetra.Mobile.Common.Sync;
using Ralmetra.Mobile.IoC;
using Ralmetra.Reader.Db.Configuration;
using Ralmetra.Reader.Db.Documents;
using Ralmetra.Reader.Sync;
using VersionInfo = Ralmetra.Reader.Db.Documents.VersionInfo;
using PresentationMode = global::Ralmetra.Mobile.Common.Publication.PresentationMode;

namespace Ralmetra.Mobile.Shared
{
    public class VersionInfoWrapper : IVersionInfo
    {
        internal VersionInfo WrappedVersioninfo { get; }

        /// <summary>
        /// Resolved from the IoC container each time a wrapper is created, because field
        /// initializers run before the constructor body; the container must therefore be set up
        /// before any wrapper is built.
        /// </summary>
        private readonly IVersionInfoRepository _versionInfoRepository =
            IoCContainer.Instance.Resolve<IVersionInfoRepository>();

        public VersionInfoWrapper(VersionInfo versionInfo)
        {
            if (versionInfo == null)
            {
                throw new ArgumentNullException(nameof(versionInfo));
            }

            WrappedVersioninfo = versionInfo;
        }

        public bool IsSynchronizedAudio => WrappedVersioninfo.IsSynchronizedAudio;

        public string AudioVoiceName => WrappedVersioninfo.AudioVoiceName;

        public TimeSpan AudioDuration => WrappedVersioninfo.AudioDuration;

        /// <summary>
        /// True when either the record's own voice or its synced audio is artificial, so an ebook
        /// linked to an artificial audiobook also reports true.
        /// </summary>
        public bool IsArtificialVoice => WrappedVersioninfo.IsArtificialVoice || WrappedVersioninfo.SyncedAudioIsArtificial;

        public long? LinkedEbookVersionId => WrappedVersioninfo.LinkedEbookVersionId;

        /// <summary>
        /// Builds a new wrapper on each read. When the record has no linked ebook, the constructor
        /// throws ArgumentNullException rather than returning null.
        /// </summary>
        public IVersionInfo LinkedEbook => new VersionInfoWrapper(WrappedVersioninfo.LinkedEbook);

        public bool HasAudioSynchronized => WrappedVersioninfo.HasAudioSynchronized;

        public long? LinkedAudiobookVersionId => WrappedVersioninfo.LinkedAudiobookVersionId;

        public string DocumentName => WrappedVersioninfo.DocumentName;

        /// <summary>
        /// Same as LinkedEbook: a fresh wrapper on each read, and ArgumentNullException when no
        /// audiobook is linked.
        /// </summary>
        public IVersionInfo LinkedAudiobook => new VersionInfoWrapper(WrappedVersioninfo.LinkedAudiobook);
        public string DocumentAuthor => WrappedVersioninfo.DocumentAuthor;

        public long DocumentSize => WrappedVersioninfo.DocumentSize;

        public long DocumentId => WrappedVersioninfo.DocumentId;

        public object DrmKey => WrappedVersioninfo.DrmKey;

        public long Id => WrappedVersioninfo.Id;

        public long Version => WrappedVersioninfo.Version;

        public DateTime DownloadDate => WrappedVersioninfo.DownloadDate;

        public DateTime PublishDate => WrappedVersioninfo.PublishDate;

        public string FileName => WrappedVersioninfo.FileName;

        public long? LastAccessPosition {
            get { return WrappedVersioninfo.LastAccessPosition; }
            set { WrappedVersioninfo.LastAccessPosition = value; }
        }

        public DateTime? LastMetaSync => WrappedVersioninfo.LastMetaSync;

        public void UpdateLastMetaSync()
        {
            // Stamps the local time from DateTime.Now on the wrapped record only.
            WrappedVersioninfo.LastMetaSync = DateTime.Now;
        }

        public DateTime? LastRatingSync => WrappedVersioninfo.LastRatingSync;

        public PresentationMode? PresentationMode {
            get
            {
                return WrappedVersioninfo.PresentationMode;
            }
            set
            {
                WrappedVersioninfo.PresentationMode = value;
            }
        }

        public DateTime? LastAccess {
            get
            {
                return WrappedVersioninfo.LastAccess;
            }
            set
            {
                WrappedVersioninfo.LastAccess = value;
            }
        }

        public string IconUrl => WrappedVersioninfo.IconUrl;

        /// <summary>
        /// Returns the raw record. UpdateLinkedEbook and UpdateLinkedAudiobook recover it from
        /// another IVersionInfo with an as-cast.
        /// </summary>
        public object VersionInfo => WrappedVersioninfo;

        public Core.Audio.OptimizedAudioMeta OpenAudioMapping()
        {
            var optimizedMeta =
                WrappedVersioninfo.OpenAudioMapping();
            
            return optimizedMeta;
        }

        public bool AudioMappingIsStored => WrappedVersioninfo.AudioMappingIsStored;

        public int AccessCount => WrappedVersioninfo.AccessCount;

        public bool IsEpub => WrappedVersioninfo.IsEpub;

        public bool IsAudio => WrappedVersioninfo.IsAudio;

        public bool IsUnlimited => WrappedVersioninfo.IsUnlimited;
        public DateTime? LastPositionModified => WrappedVersioninfo.LastPositionModified;

        public DateTime? FirstDownloadDate => WrappedVersioninfo.FirstDownloadDate;
        public bool IsTrashed => WrappedVersioninfo.IsTrashed;

        /// <summary>
        /// Links an ebook only when this item is audio and the argument wraps a database
        /// VersionInfo; in every other case it returns without a change.
        /// </summary>
        public void UpdateLinkedEbook(IVersionInfo ebook)
        {
            if (ebook == null)
            {
                return;
            }

            if (!IsAudio)
            {
                return;
            }

            var versionInfo = ebook.VersionInfo as VersionInfo;

            if (versionInfo == null)
            {
                return;
            }
           
            WrappedVersioninfo.LinkedEbook = versionInfo;
        }

        /// <summary>
        /// Unlike UpdateLinkedEbook, the audio check here is on the argument, not on this item.
        /// When it passes, the audiobook's duration, voice name and artificial flag are copied into
        /// the Synced fields before the link is set. IsArtificialVoice reads
        /// SyncedAudioIsArtificial from those fields.
        /// </summary>
        public void UpdateLinkedAudiobook(IVersionInfo audiobook)
        {
            if (audiobook == null)
            {
                return;
            }

            if (!audiobook.IsAudio)
            {
                return;
            }

            var versionInfo = audiobook.VersionInfo as VersionInfo;

            if (versionInfo == null)
            {
                return;
            }

            WrappedVersioninfo.HasAudioSynchronized = true;
            WrappedVersioninfo.SyncedAudioDuration = versionInfo.AudioDuration;
            WrappedVersioninfo.SyncedAudioVoiceName = versionInfo.AudioVoiceName;
            WrappedVersioninfo.SyncedAudioIsArtificial = versionInfo.IsArtificialVoice;
            WrappedVersioninfo.LinkedAudiobook = versionInfo;
        }

        public long? LastLocalPosition
        {
            get { return WrappedVersioninfo.LastLocalPosition; }
            set { WrappedVersioninfo.LastLocalPosition = value; }
        }

        public bool IsSample => WrappedVersioninfo.IsSample;

        public long? OpenPosition => WrappedVersioninfo.OpenPosition;
        public int Progress
        {
            get { return WrappedVersioninfo.Progress; }
            set { WrappedVersioninfo.Progress = value; }
        }

        public bool IsSynchrobook => WrappedVersioninfo.IsSynchrobook;

        public bool HasDownloadedContent()
        {
            return WrappedVersioninfo.HasDownloadedContent();
        }

        public bool SyncedAudioIsArtificial => WrappedVersioninfo.SyncedAudioIsArtificial;

        public bool IsDocumentLocalOnly => WrappedVersioninfo.Document.IsLocalOnly;

        public bool IsPaperDocumentCategory => WrappedVersioninfo.Document.Category.IsPaper;

        /// <summary>
        /// Decides whether the item can be opened from what is on the device; both checks are
        /// lambdas, so only the branch taken runs. For example, a synchrobook EPUB in Audio mode is
        /// openable when any audio TOC for DocumentId is downloaded. In null or Ebook mode it needs
        /// downloaded ebook content, and any other mode throws ArgumentOutOfRangeException.
        /// </summary>
        public bool CanBeOpened
        {
            get
            {
                // Looks up TOCs by DocumentId rather than by the version Id, and a single
                // downloaded TOC is enough.
                Func<bool> audioExists = () => IoCContainer.Instance.Resolve<IAudioTocRepository>().GetTocsForAudioBookId(DocumentId).Any(x => x.IsDownloaded);
                Func<bool> ebookExists = HasDownloadedContent;

                if (IsSynchrobook)
                {
                    if (IsEpub)
                    {
                        switch (PresentationMode)
                        {
                            case null:
                            case Common.Publication.PresentationMode.Ebook:
                                return ebookExists();
                            case Common.Publication.PresentationMode.Audio:
                                return audioExists();
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }

                    // A synchrobook that is not an EPUB depends on audio alone.
                    return audioExists();
                }

                // Outside synchrobooks, EPUBs need ebook content and audio items need a downloaded
                // TOC; anything else is never openable.
                return IsEpub ? ebookExists() : IsAudio && audioExists();
            }
        }

        /// <summary>
        /// These three are plain auto-properties kept only on the wrapper and never read from or
        /// written to the record. A new wrapper therefore starts with false, false and null.
        /// </summary>
        public bool HasAudioContent { get; set; }
        public bool IsAudiobookUnlimited { get; set; }
        public long? AudioVersionId { get; set; }
        /// <summary>
        /// An unlimited audiobook gives false here, since the item must also be an EPUB.
        /// </summary>
        public bool IsEbookUnlimited => IsEpub && IsUnlimited;
        public bool IsManual => WrappedVersioninfo.IsManual;
        
        public IEnumerable<IContentInfoWrapper> GetContent()
        {
            // The Select is lazy, so each enumeration wraps the record's content again in new
            // ContentInfoWrapper objects.
            return WrappedVersioninfo.GetContent().Select(contentInfo => new ContentInfoWrapper(contentInfo));
        }

        public string CoverUrl => WrappedVersioninfo.CoverUrl;

        public void RemoveAudioMapping()
        {
            WrappedVersioninfo.RemoveMapping();
        }

        public int? UserRating => WrappedVersioninfo.UserRating;
        public DateTime? EndDate => WrappedVersioninfo.EndDate;

        /// <summary>
        /// Unlike the other setters, this one saves the wrapper through the repository right after
        /// changing the record.
        /// </summary>
        public bool RatingDialogShown
        {
            get { return WrappedVersioninfo.RatingDialogShown; }
            set
            {
                WrappedVersioninfo.RatingDialogShown = value;
                _versionInfoRepository.Save(this);
            }
        }

        public void SetUserRating(int userRating)
        {
            WrappedVersioninfo.SetUserRating(userRating);
        }

        public bool MarkAsRead()
        {
            return WrappedVersioninfo.MarkAsRead();
        }

        public bool MarkAsUnread()
        {
            return WrappedVersioninfo.MarkAsUnread();
        }

        /// <summary>
        /// A sample, a manual item, or one with an EndDate already set cannot be marked as read.
        /// </summary>
        public bool CanBeMarkAsRead => !EndDate.HasValue && !IsSample && !IsManual;

        /// <summary>
        /// The rating dialog is offered only for a document that is not a sample, not local-only
        /// and not manual, and that has no user rating yet.
        /// </summary>
        public bool CanUserRatingDialogBeShown => !IsSample && !IsDocumentLocalOnly && !IsManual && !UserRating.HasValue;

        public DateTime? LastModificationDate
        {
            get { return WrappedVersioninfo.LastModificationDate; }
            set { WrappedVersioninfo.LastModificationDate = value; }
        }

        public DateTime OrderDate => WrappedVersioninfo.OrderDate;
    }
}
