/*
 * Wraps a SqlVersionInfo row as a catalogue entry so a catalogue item can be handled through the
 * CatalogueVersionInfo API. It is built either from a database reader row or from a
 * DetailedItemResponse plus a URL; the second path creates and saves a SqlDocumentInfo first, then
 * fills the version fields on inner. Properties that map to stored columns forward to inner and
 * reach the database only through save, which writes inner and, for ordered items, the document
 * too. Other members keep values in memory, return constants while dropping writes, or throw, so
 * code that treats this as a full version entry must avoid those members.
 */
using System;
using System.Data;
using System.IO;
using Ralmetra.Core.Comm.Data;
using Ralmetra.Core.Comm.Packets.Responses.Catalogue;
using Ralmetra.Core.Utils.Encryption;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Db.Sql.Documents
{
    /// <summary>
    /// Catalogue entry backed by SqlVersionInfo. Many members are held only in memory, ignore
    /// writes, or throw NotImplementedException.
    /// </summary>
    public class SqlCatalogueVersionInfo : CatalogueVersionInfo
    {
        /// <summary>
        /// Holds every value that save stores; forwarding properties read and write it directly, so
        /// setting them changes nothing in the database until save runs.
        /// </summary>
        private SqlVersionInfo inner;

        private bool audioMappingIsStored;

        /// <summary>
        /// Loads inner from the reader's current row with Retrieval.DEFAULT; the document comes
        /// from inner, so nothing is saved here, unlike the other constructor.
        /// </summary>
        internal SqlCatalogueVersionInfo(IDataReader reader)
        {
            inner = new SqlVersionInfo(reader, Retrieval.DEFAULT);
        }

        /// <summary>
        /// Saves the document at once, so a document row exists even if this version is never
        /// saved. A size of -1 means the size is not known yet.
        /// </summary>
        internal SqlCatalogueVersionInfo(DetailedItemResponse item, string url)
        {
            inner = new SqlVersionInfo();
            // Goes through the internal Document setter, which stores the new SqlDocumentInfo in
            // inner. The category is Paper only when the response is a DetailedPaperResponse,
            // otherwise Book; AutoUpdate starts false.
            Document = new SqlDocumentInfo(item.Id)
            {
                Author = item.Author,
                AutoUpdate = false,
                Category = item is DetailedPaperResponse ? CategoryInfo.Paper : CategoryInfo.Book,
                Name = item.Title
            };
            // Runs before any version field is set, so the document row is written with only the
            // id, author, category and name given above.
            Document.save();
            // Local time from DateTime.Now, not UTC.
            DownloadDate = DateTime.Now;
            FileName = url;
            PublishDate = item.PublishDate;
            Description = item.Description;
            Version = item.Version;
            DocumentSize = -1;

            // Only paper responses carry an issue name; for books IssueName is set to null
            // explicitly.
            IssueName = (item is DetailedPaperResponse) ? ((item as DetailedPaperResponse).IssueName) : null;
        }

        /// <summary>
        /// The document is saved again only for ordered items.
        /// </summary>
        public override void save()
        {
            // inner is written first; the document save after it depends on the catalogue state,
            // so for other states changes made through Document stay unsaved.
            inner.save();
            if (CatalogueState == CatalogueItemState.ORDERED)
                Document.save();
        }

        #region CatalogueVersionInfo

        /// <summary>
        /// Plain auto-properties, not copied to inner, so they are not stored by save.
        /// </summary>
        public override string AudioVoiceName
        {
            get;
            set;
        }

        public override TimeSpan AudioDuration
        {
            get;
            set;
        }

        public override bool IsArtificialVoice
        {
            get;
            set;
        }

        /// <summary>
        /// Each linked id and its linked VersionInfo are separate auto-properties; setting an id
        /// does not load or clear the matching object, and neither is stored by save.
        /// </summary>
        public override Nullable<long> LinkedEbookVersionId
        {
            get;
            set;
        }

        public override VersionInfo LinkedEbook
        {
            get;
            set;
        }

        public override Nullable<long> LinkedAudiobookVersionId
        {
            get;
            set;
        }

        public override VersionInfo LinkedAudiobook
        {
            get;
            set;
        }

        /// <summary>
        /// The synced-audio members, like the audio members above, live only in this object and are
        /// lost once it is discarded.
        /// </summary>
        public override bool HasAudioSynchronized
        {
            get;
            set;
        }

        public override bool SyncedAudioIsArtificial
        {
            get;
            set;
        }

        public override string SyncedAudioVoiceName
        {
            get;
            set;
        }

        public override TimeSpan SyncedAudioDuration
        {
            get;
            set;
        }

        /// <summary>
        /// Getter and setter both go through inner, so a document set here is the one that
        /// inner.save and this type's save work with.
        /// </summary>
        public override DocumentInfo Document
        {
            get
            {
                return inner.Document;
            }
            internal set
            {
                inner.Document = value;
            }
        }

        /// <summary>
        /// Read-only here; these document values come from inner and cannot be set on this type.
        /// </summary>
        public override string DocumentName
        {
            get
            {
                return inner.DocumentName;
            }
        }

        public override string DocumentAuthor
        {
            get
            {
                return inner.DocumentAuthor;
            }
        }


        /// <summary>
        /// Forwarded, so the -1 set by the item constructor is what save stores until a real size
        /// is assigned.
        /// </summary>
        public override long DocumentSize
        {
            get
            {
                return inner.DocumentSize;
            }
            set
            {
                inner.DocumentSize = value;
            }
        }

        public override long DocumentId
        {
            get
            {
                return inner.DocumentId;
            }
        }

        public override CategoryInfo DocumentCategory
        {
            get { return inner.DocumentCategory; }
        }

        /// <summary>
        /// Always null, and assignments are discarded.
        /// </summary>
        public override EncryptionKey DrmKey
        {
            get
            {
                return null;
            }
            set
            {
            }
        }


        public override long Id
        {
            get
            {
                return inner.Id;
            }
            // Throws, so any base or derived code that sets Id fails on this type.
            protected set
            {
                throw new NotImplementedException();
            }
        }

        public override long Version
        {
            get
            {
                return inner.Version;
            }
            set
            {
                inner.Version = value;
            }
        }

        /// <summary>
        /// DownloadDate, PublishDate, FileName, Description and IssueName all forward to inner, so
        /// the values the item constructor assigns are stored by save.
        /// </summary>
        public override DateTime DownloadDate
        {
            get
            {
                return inner.DownloadDate;
            }
            set
            {
                inner.DownloadDate = value;
            }
        }

        public override DateTime PublishDate
        {
            get
            {
                return inner.PublishDate;
            }
            set
            {
                inner.PublishDate = value;
            }
        }

        public override string FileName
        {
            get
            {
                return inner.FileName;
            }
            set
            {
                inner.FileName = value;
            }
        }

        /// <summary>
        /// Both reading positions are nullable; null passes straight through to inner.
        /// </summary>
        public override Nullable<long> LastAccessPosition
        {
            get
            {
                return inner.LastAccessPosition;
            }
            set
            {
                inner.LastAccessPosition = value;
            }
        }

        public override Nullable<long> LastLocalPosition
        {
            get
            {
                return inner.LastLocalPosition;
            }
            set
            {
                inner.LastLocalPosition = value;
            }
        }

        public override string Description
        {
            get
            {
                return inner.Description;
            }
            set
            {
                inner.Description = value;
            }
        }

        public override string IssueName
        {
            get
            {
                return inner.IssueName;
            }
            set
            {
                inner.IssueName = value;
            }
        }

        /// <summary>
        /// Always false; writes are ignored.
        /// </summary>
        public override bool IsTrashed
        {
            get
            {
                return false;
            }
            internal set
            {
            }
        }


        /// <summary>
        /// TimeSpent and the totals below are separate values on inner; setting TimeSpent does not
        /// add to TotalTimeSpent here.
        /// </summary>
        public override long TimeSpent
        {
            get
            {
                return inner.TimeSpent;
            }
            set
            {
                inner.TimeSpent = value;
            }
        }

        public override long TotalTimeSpent
        {
            get
            {
                return inner.TotalTimeSpent;
            }
            set
            {
                inner.TotalTimeSpent = value;
            }
        }

        public override long TotalAccessCount
        {
            get
            {
                return inner.TotalAccessCount;
            }
            set
            {
                inner.TotalAccessCount = value;
            }
        }

        public override long TotaWordsCount
        {
            get
            {
                return inner.TotaWordsCount;
            }
            set
            {
                inner.TotaWordsCount = value;
            }
        }

        public override long AvailableVersion
        {
            get
            {
                return inner.AvailableVersion;
            }
            set
            {
                inner.AvailableVersion = value;
            }
        }


        /// <summary>
        /// StartDate and EndDate always read null and drop writes, so a catalogue entry never
        /// reports a usage period.
        /// </summary>
        public override Nullable<DateTime> StartDate
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        public override Nullable<DateTime> EndDate
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// Constant false; assigning true has no effect, so a check right after setting it still
        /// sees false.
        /// </summary>
        public override bool IsIndexed
        {
            get
            {
                return false;
            }
            set
            {
            }
        }


        public override bool IsSample
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        #endregion

        #region IndexedFile

        /// <summary>
        /// Download state is not kept for catalogue entries.
        /// </summary>
        public override void SetDownloadedWhole()
        {
        }

        /// <summary>
        /// Like SetDownloadedWhole, a no-op, so download state read afterwards does not reflect the
        /// call.
        /// </summary>
        public override void SetDownloadedNone()
        {
        }

        /// <summary>
        /// Returns null for both read and write requests; callers must handle a null stream.
        /// </summary>
        protected override Stream OpenAudioMapping(bool allowWrite)
        {
            return null;
        }

        /// <summary>
        /// Fixed false, matching OpenAudioMapping returning no stream.
        /// </summary>
        public override bool AudioMappingIsStored
        {
            get { return false; }
        }

        #endregion

        #region IRevocable

        /// <summary>
        /// Revocation is never reported for catalogue entries, and writes are dropped.
        /// </summary>
        public override bool IsRevoked
        {
            get
            {
                return false;
            }
            set { }
        }

        #endregion

        /// <summary>
        /// Always null, matching IsTrashed always being false.
        /// </summary>
        public override Nullable<DateTime> LastTrashChange
        {
            get
            {
                return null;
            }
            set { }
        }

        /// <summary>
        /// Memory-only, so the flag is back to false whenever the entry is loaded again from a
        /// reader.
        /// </summary>
        public override bool RatingDialogShown
        {
            get;
            set;
        }

        public override Nullable<DateTime> LastModificationDate
        {
            get;
            set;
        }

        /// <summary>
        /// ContentType and SelectedContentType are separate values on inner; setting one leaves the
        /// other unchanged.
        /// </summary>
        public override Ralmetra.Reader.Db.Documents.ContentType ContentType
        {
            get
            {
                return inner.ContentType;
            }
            set
            {
                inner.ContentType = value;
            }
        }

        /// <summary>
        /// Forwarded to inner, so it is stored with the row by save.
        /// </summary>
        public override bool IsHybrid
        {
            get
            {
                return inner.IsHybrid;                
            }
            set
            {
                inner.IsHybrid = value;                
            }
        }

        public override Ralmetra.Reader.Db.Documents.ContentType SelectedContentType
        {
            get
            {
                return inner.SelectedContentType;
            }
            set
            {
                inner.SelectedContentType = value;
            }
        }

        /// <summary>
        /// Throws on any access, so callers must not touch these members on catalogue entries.
        /// </summary>
        public override Nullable<int> TotalRalmetraPages
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Internal and read-only; any read throws.
        /// </summary>
        internal override string SerializedRegions
        {
            get { throw new NotImplementedException(); }
        }

        #region android

        /// <summary>
        /// Both get and set throw NotImplementedException, as do the other members in this region.
        /// </summary>
        public override Nullable<DateTime> LastMetaSync
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public override Nullable<DateTime> LastRatingSync
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        public override Nullable<Ralmetra.Mobile.Common.Publication.PresentationMode> PresentationMode
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// The setter is protected but also throws, so base class code that updates this value
        /// fails on this type.
        /// </summary>
        public override Nullable<DateTime> LastPositionModified
        {
            get
            {
                throw new NotImplementedException();
            }
            protected set
            {
                throw new NotImplementedException();
            }
        }

        public override Nullable<DateTime> FirstDownloadDate
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Throws on read as well as write, so nothing can check for a cover without catching the
        /// exception.
        /// </summary>
        public override string CoverUrl
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        #endregion android
    }
}
