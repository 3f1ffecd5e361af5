using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Ralmetra.Core.Audio;
using Ralmetra.Core.Comm.Unlimited;
using Ralmetra.Core.Utils.Encryption;
using Ralmetra.Mobile.Common.Publication;
using Ralmetra.Reader.Db.Cache;
using Ralmetra.Reader.Db.Sql.Documents;

namespace Ralmetra.Reader.Db.Documents
{
	/// <summary>
	/// Base class for mobile versions e-books.
	/// </summary>
	public abstract class VersionInfo : DocObject
	{
		#region Position type marking

		/// <summary>
		/// Starting byte of last position according to epub version.
		/// </summary>
		private const byte ENCODED_POSITION_HEADER = 254;

		/// <summary>
		/// Checks whether the given position was encoded with <see cref="encodeLastPos"/>.
		/// </summary>
		public static bool isPositionEncoded( long val )
		{
			// BitConverter follows machine byte order; on little-endian hosts bytes[7] is the most
			// significant byte. A top byte of 254 (0xFE) has its high bit set, so every encoded
			// value is negative and stays apart from any non-negative plain position.
			byte[] bytes = BitConverter.GetBytes( val );
			if( bytes.Length != 8 )
				return false;

			return bytes[7] == ENCODED_POSITION_HEADER;
		}

		/// <summary>
		/// Encodes the chapter index and the position within the chapter into a single value.
		/// </summary>
		public static long encodeLastPos( short chapter, int pos )
		{
			// Byte layout: 0-3 hold pos, 4 stays zero, 5 holds the chapter's low byte, 6 its high
			// byte, and 7 the header. For example, chapter 3 with pos 1000 becomes bytes E8 03 00
			// 00 00 03 00 FE, which is 0xFE000300000003E8.
			byte[] bytes = new byte[8];
			bytes[7] = ENCODED_POSITION_HEADER;
			// A negative chapter still round-trips: -1 becomes bytes FF FF, and decodePosition
			// rebuilds 0xFFFF, which casts back to short -1.
			bytes[6] = (byte)( chapter >> 8 );
			bytes[5] = (byte)( chapter & 0xFF );
			// Only the four bytes of pos are copied, so a negative pos such as -1 fills bytes 0-3
			// with FF while byte 4 stays zero.
			Array.Copy( BitConverter.GetBytes( pos ), 0, bytes, 0, 4 );
			return BitConverter.ToInt64( bytes, 0 );
		}

		/// <summary>
		/// Decodes the position encoded with <see cref="encodeLastPos"/>.
		/// </summary>
		public static EpubPosition decodePosition( long pos )
		{
			// Any value whose top byte is not 254 is rejected, including every plain non-negative
			// position.
			if( !isPositionEncoded( pos ) )
				throw new ArgumentException( "position is not properly encoded" );

			byte[] bytes = BitConverter.GetBytes( pos );
			// Byte 4 is never read; the chapter comes from bytes 5-6 and the position from bytes
			// 0-3.
			return new EpubPosition {
				chapterIndex = (short)( ( bytes[6] << 8 ) + bytes[5] ),
				position = BitConverter.ToInt32( bytes, 0 )
			};
		}

		/// <summary>
		/// Decoded position in an epub.
		/// </summary>
		public class EpubPosition
		{
			/// <summary>
			/// Index of the chapter.
			/// </summary>
			public short chapterIndex;

			/// <summary>
			/// Position within the chapter.
			/// </summary>
			public int position;

			/// <summary>
			/// Returns string representation for debugging.
			/// </summary>
			public override string ToString()
			{
				return String.Format( "chapter={0}, position={1}", chapterIndex, position );
			}
		}

		#endregion

		/// <summary>
		/// Version-level synchronization date for Unlimited.
		/// </summary>
		protected DateTime? lastAccess;

		/// <summary>
		/// Local number of accesses.
		/// </summary>
		private int accessCount;

		/// <summary>
		/// User rating taht is synchronized within DB.
		/// The newest rating for user.
		/// </summary>
		protected int? rating;

		/// <summary>
		/// Indicates when the rating was last changed, it will be send to the server.
		/// Value means miliseconds frim the moment of rating change, if <see cref="LastRatingSync"/> is less than the rating edit  date or NULL,
		/// then edit date = current date.
		/// </summary>
		protected long? ratingEdited;

		/// <summary>
		/// Progress of reading in percentage.
		/// </summary>
		protected int progress;

	    private IReadRegions regions;

		/// <summary>
		/// Default icon file name. The actual URL is a bit different though.
		/// </summary>
		public const string DEFAULT_ICON_FILE = "miniature.jpg";

		/// <summary>
		/// Default system icon.
		/// </summary>
		public const string DEFAULT_SYSTEM_ICON = "book.png";

		/// <summary>
		/// Default catalogue icon.
		/// </summary>
		protected const string DEFAULT_CATALOGUE_ICON = "book.png";

		/// <summary>
		/// Template for document URLs. 
		/// </summary>
		private const string DOC_URL_FORMAT = "/?id={0}";

		/// <summary>
		/// Which fields were queried.
		/// </summary>
		protected Retrieval retrievedFields;

		/// <summary>
		/// Mapping object.
		/// </summary>
		private static readonly IVersionInfoMapping mapping =
			new CachedVersionInfoMapping(new SqlVersionMapping());

		/// <summary>
		/// Audio map template string.
		/// </summary>
		protected const string AudioMapTemplate = "{0}/audio.map";

		/// <summary>
		/// The mapping file path.
		/// </summary>
		protected string mappingFilePath;

		/// <summary>
		/// Lock for regions data.
		/// </summary>
		protected readonly object regionDataLock = new object();

		/// <summary>
		/// Does the mapping is stored?
		/// </summary>
		bool audioMappingIsStored;

	    #region Abstract properties

		#region Audiobook properties
		/// <summary>
		/// Gets/sets the synthesized audio voice name.
		/// </summary>
		public abstract string AudioVoiceName { get; set; }

		/// <summary>
		/// Gets/sets the synthesized audiobook duration.
		/// </summary>
		public abstract TimeSpan AudioDuration { get; set; }

		/// <summary>
		/// Gets/sets a flag, which indicates the audio 
		/// is artificial or human voice.
		/// </summary>
		public abstract bool IsArtificialVoice { get; set; }

		/// <summary>
		/// Gets/sets the id of linked version ebook.
		/// </summary>
		public abstract long? LinkedEbookVersionId { get; set; }

		/// <summary>
		/// Gets/sets the version ebook instance or null if no linked ebook version.
		/// </summary>
		public abstract VersionInfo LinkedEbook { get; set; }

		/// <summary>
		/// Gets/sets the id of linked version audiobook.
		/// </summary>
		public abstract long? LinkedAudiobookVersionId { get; set; }

		/// <summary>
		/// Gets/sets the version audiobook instance or null if no linked audiobook version.
		/// </summary>
		public abstract VersionInfo LinkedAudiobook { get; set; }

	    /// <summary>
		/// Returns whether the version has synchronized audio content.
		/// </summary>
		public bool IsSynchronizedAudio
		{
			// Either a voice name or a positive duration is enough to count as synchronized audio.
			get { return !String.IsNullOrEmpty(AudioVoiceName) || AudioDuration > TimeSpan.Zero; }
		}


		/// <summary>
		/// Gets/sets the HasAudioSynchronized value indicates that epub has associated audiobook.
		/// </summary>
		public abstract bool HasAudioSynchronized { get; set; }


		/// <summary>
		/// Gets/sets value that indicates if associated synchronized audiobook has been synthisezed.
		/// </summary>
		public abstract bool SyncedAudioIsArtificial { get; set; }

		/// <summary>
		/// Gets/sets the associated synchronized audiobook voice name.
		/// </summary>
		public abstract string SyncedAudioVoiceName { get; set; }

		/// <summary>
		/// Gets/sets the associated synchronized audiobook duration.
		/// </summary>
		public abstract TimeSpan SyncedAudioDuration { get; set; }

		#endregion

		/// <summary>
		/// Gets/sets the document info object.
		/// </summary>
		public abstract DocumentInfo Document { get; internal set; }

		/// <summary>
		/// Gets the document name.
		/// </summary>
		public abstract string DocumentName { get; }

		/// <summary>
		/// Gets the document author.
		/// </summary>
		public abstract string DocumentAuthor { get; }

		/// <summary>
		/// Gets/sets the document size.
		/// </summary>
		public abstract long DocumentSize { get; set; }

		/// <summary>
		/// Gets the document ID.
		/// </summary>
		public abstract long DocumentId { get; }

		/// <summary>
		/// Gets the category to which the document belongs.
		/// </summary>
		public abstract CategoryInfo DocumentCategory { get; }

		/// <summary>
		/// Gets/sets the EPUB drm key.
		/// </summary>
		public abstract EncryptionKey DrmKey { get; set; }

		/// <summary>
		/// Gets the id.
		/// </summary>
		public abstract long Id { get; protected set; }

		/// <summary>
		/// Gets/sets the version.
		/// </summary>
		public abstract long Version { get; set; }

		/// <summary>
		/// Gets/sets the version download date.
		/// </summary>
		public abstract DateTime DownloadDate { get; set; }

		/// <summary>
		/// Gets/sets the publish date.
		/// </summary>
		public abstract DateTime PublishDate { get; set; }

		/// <summary>
		/// Gets/sets the version file name.
		/// This name is relative to the Config.DocumentFolder, should not contain directories.
		/// Set only for general purpose documents.
		/// </summary>
		public abstract string FileName { get; set; }

        #region Line 379

        /// <summary>
        /// Gets/sets the last access position.
        /// </summary>
        public abstract long? LastAccessPosition { get; set; }

	    /// <summary>
	    /// Gets or sets the position in EPUB, provided by EPUB reader, but which might not yet syncd with server.
	    /// </summary>
	    /// <remarks>
	    /// Can be used without login.
	    /// </remarks>
	    public abstract long? LastLocalPosition { get; set; }

	    /// <summary>
	    /// Gets the position that can be used to open the document in the reader. 
	    /// It represent the latest known reading postion which is <see cref="LastLocalPosition"/> if not <c>null</c>
	    /// or <see cref="LastAccessPosition"/> if the local position was not yet set.
	    /// </summary>
	    /// <remarks>
	    /// Read only property, If you need to set the position that you want to open with, set the 
	    /// appropriate property - either <see cref="LastLocalPosition"/> or <see cref="LastAccessPosition"/>
	    /// </remarks>
	    public long? OpenPosition
	    {
	        get
	        {
	            var lastTry = LastLocalPosition;
	            // A non-null local position always wins, whatever LastAccessPosition holds. The
	            // server value is used only while the local one is unset.
	            return (lastTry == null) ? LastAccessPosition : (long?)lastTry;
	        }
	    }


	    #endregion

	    /// <summary>
		/// Gets/sets the content type.
		/// </summary>
		public abstract ContentType ContentType { get; set; }

		/// <summary>
		/// Gets/sets the date of the last meta synchronization.
		/// </summary>
		public abstract DateTime? LastMetaSync { get; set; }

		/// <summary>
		/// Gets/sets the date of the last rating synchronization.
		/// </summary>
		public abstract DateTime? LastRatingSync { get; set; }

		/// <summary>
		/// Gets the date when the position was last modified.
		/// </summary>
		public abstract DateTime? LastPositionModified { get; protected set; }

		/// <summary>
		/// Checks if at least some of the version content was downloaded.
		/// </summary>
		public bool HasDownloadedContent()
		{
			// Samples, manual items, platform extensions and audio count as having content without
			// any check of their content rows.
			if( IsSample || IsManual || IsPlatformExtension || ContentType == ContentType.AUDIO )
				return true;

			List<ContentInfo> cont = GetContent();
			if( cont.Count > 0 )
			{
				// check if any part was downloaded
				foreach( ContentInfo ci in cont )
					if( ci.IsDownloaded )
						return true;
			}
			return false;
		}

		/// <summary>
		/// Returns true if the version has no particular type.
		/// For example, PDF / EPUB / MOBI etc. are not multi content type since they are of single type -
		/// the document has no other representation.
		/// </summary>
		public bool IsMultiType
		{
			get
			{
				// The comparison is exact equality. Any other value, including NONE or a
				// combination of flags such as EPUB together with AUDIO, counts as multi type.
				return ContentType != ContentType.AUDIO &&
				       ContentType != ContentType.EPUB &&
				       ContentType != ContentType.PDF &&
				       ContentType != ContentType.MOBI;
			}
		}

		/// <summary>
		/// Returns the sum of downloaded bytes of all the content within.
		/// </summary>
		public long GetDownloadBytes()
		{
			long res = 0;

			foreach( ContentInfo ci in GetContent() )
				res += ci.DownloadedSize;

			return res;
		}
		
		/// <summary>
		/// Returns true if the version is of multi content type,
		/// but no variant is selected / downloaded.
		/// </summary>
		public bool HasToSelectContent
		{
			// Hybrid versions never require a choice, even when they are multi type.
			get { return IsMultiType && !IsHybrid && SelectedContentType == ContentType.NONE; }
		}

		/// <summary>
		/// Creates new content. Does not save, so you need to save to make content visible.
		/// </summary>
		/// <returns>New ContentInfo.</returns>
		public abstract ContentInfo CreateContent();

		/// <summary>
		/// Returns all contents within this version.
		/// If nothing is found, returns a list with zero elements.
		/// </summary>
		public abstract List<ContentInfo> GetContent();

		/// <summary>
		/// Returns content within this version of the given type.
		/// </summary>
		/// <param name="type">Returned contents will be of this type.</param>
		public abstract List<ContentInfo> GetContent( ContentType type );

		/// <summary>
		/// Returns content for this version of the given order.
		/// </summary>
		/// <param name="order">Requested order.</param>
		/// <returns>ContentInfo found or null.</returns>
		public abstract ContentInfo GetContentByOrder( int order );

		/// <summary>
		/// Returns content for this version of the given file name.
		/// </summary>
		/// <param name="name">Requested file name.</param>
		/// <returns>ContentInfo found or null.</returns>
		public abstract ContentInfo GetContentByFilename( string name );

		/// <summary>
		/// Returns content for this version of the given hash.
		/// </summary>
		/// <param name="hash">Requested hash.</param>
		/// <returns>ContentInfo found or null.</returns>
		public abstract ContentInfo GetContentByHash( byte[] hash );

		/// <summary>
		/// Deletes all the content for the current version.
		/// </summary>
		public abstract void ClearContent();

		/// <summary>
		/// Deletes the given content info from content info list.
		/// ContentInfo should contain an id.
		/// </summary>
		public abstract void DeleteContent( ContentInfo ci );

		/// <summary>
		/// Gets/sets whether this version is a hybrid version.
		/// Each hybrid version has all the content types for downloading.
		/// Returns false for general purpose versions.
		/// </summary>
		public abstract bool IsHybrid { get; set; }

		/// <summary>
		/// The user selected content type for special cases when this version
		/// is of multi type instead of manual. This type is set if user
		/// explicitly selects content variant in the download dialog.
		/// </summary>
		public abstract ContentType SelectedContentType { get; set; }

		/// <summary>
		/// Returns true if this document was added manually.
		/// </summary>
		public virtual bool IsManual
		{
			get { return false; }
		}

		/// <summary>
		/// Returns true if this is a catalogue shortcut - a fake instance that
		/// represents a catalogue subtree.
		/// </summary>
		public bool IsCatalogueShortcut
		{
			// A DocumentSize of -1 is a marker, not a size. Real documents must keep a
			// non-negative size or they will be taken for shortcuts.
			get { return DocumentSize == -1; }
		}

		/// <summary>
		/// Is this version an 'ordered' item of a catalogue?
		/// </summary>
		public bool IsOrderedItem
		{
			// -2 is the second size marker; see IsCatalogueShortcut.
			get { return DocumentSize == -2; }
		}

		/// <summary>
		/// This property indicates if given VersionInfo instance is a platform
		/// extension shortcut (that is a fake VersionInfo that represents
		/// a platform widget).
		/// </summary>
		public bool IsPlatformExtension
		{
			// A negative document id marks a platform extension. IconUrl, DocumentUrl and MenuIcon
			// all branch on this.
			get { return DocumentId < 0; }
		}

		/// <summary>
		/// Gets/sets a short description.
		/// Useful for manual versions.
		/// </summary>
		public abstract string Description { get; set; }

		/// <summary>
		/// Gets/sets name of issue for multiple issues.
		/// </summary>
		public abstract string IssueName { get; set; }

		/// <summary>
		/// Returns true if the document is deleted.
		/// In this case, related contents are still available in the DB.
		/// </summary>
		public abstract bool IsTrashed { get; internal set; }

		/// <summary>
		/// Gets true if this document was not accessed yet. 
		/// </summary>
		public bool IsNew
		{
			get
			{
				// Trashed, manual and extension items are never reported as new, whatever
				// LastAccess holds.
				if( !IsTrashed && !IsManual && !IsPlatformExtension )
					return !this.LastAccess.HasValue;	// never opened
				return false;
			}
		}

		/// <summary>
		/// Gets the icon URL of the version.
		/// </summary>
		public virtual string IconUrl
		{
			get
			{
				// Extensions keep their icon URL in Description. This check runs first, so an
				// extension that also carries a size marker still gets Description.
				if( IsPlatformExtension )
					return Description;
				if( IsCatalogueShortcut || IsOrderedItem )
					return DEFAULT_CATALOGUE_ICON;
				// For example, FileName "abc" gives "/abc/miniature.jpg".
				return String.Format( "/{0}/{1}", FileName, DEFAULT_ICON_FILE );
			}
		}

		/// <summary>
		/// Gets the menu icon for platform extensions, null otherwise.
		/// </summary>
		public string MenuIcon
		{
			get
			{
				// The extension's menu icon is stored in Document.TempFileName, so Document must
				// be loaded here.
				if( IsPlatformExtension )
					return Document.TempFileName;
				return null;
			}
		}

		/// <summary>
		/// Gets the URL of the document.
		/// </summary>
		public virtual string DocumentUrl
		{
			get
			{
				// Placeholder items carry their target in FileName; real documents get "/?id=42"
				// for Id 42.
				if( IsCatalogueShortcut || IsOrderedItem || IsPlatformExtension )
					return FileName;
				return String.Format( DOC_URL_FORMAT, Id );
			}
		}

		#region Line 1541
		/// <summary>
		/// Gets/sets the time (seconds) spent in reader since last synchronization.
		/// This value is incremented on every opening and reset when meta is synchronized.
		/// </summary>
		public abstract long TimeSpent { get; set; }

		/// <summary>
		/// Gets/sets the total time (seconds) spent in reader.
		/// </summary>
		public abstract long TotalTimeSpent { get; set; }

		/// <summary>
		/// Gets/sets the total access count.
		/// </summary>
		public abstract long TotalAccessCount { get; set; } 

		/// <summary>
		/// Gets/sets the count of words in the document.
		/// </summary>
		public abstract long TotaWordsCount { get; set; }

		/// <summary>
		/// Gets/sets the total count of Ralmetra pages.
		/// </summary>
		public abstract int? TotalRalmetraPages { get; set; }

		#endregion

		/// <summary>
		/// Gets the serialized read regions.
		/// </summary>
		internal abstract string SerializedRegions { get; }


		/// <summary>
		/// Gets/sets document start date.
		/// </summary>
		public abstract DateTime? StartDate { get; set; }

		/// <summary>
		/// Gets/sets document end date.
		/// </summary>
		public abstract DateTime? EndDate { get; set; }

		/// <summary>
		/// Gets/sets a value indicating whether links are indexed in the full text search table.
		/// </summary>
		public abstract bool IsIndexed { get; set; }


		/// <summary>
		/// Gets/sets a value indicating if the version has a sample.
		/// </summary>
		public abstract bool IsSample { get; set; }

		#region Catalogue

		/// <summary>
		/// Gets/sets the logos file URL.
		/// null if not available.
		/// </summary>
		public abstract string CoverUrl { get; set; }

		/// <summary>
		/// Is mapping stored in document folder?
		/// </summary>
		public abstract bool AudioMappingIsStored { get; }
		#endregion

		/// <summary>
		/// Gets/sets whether this is revoked version.
		/// </summary>
		public abstract bool IsRevoked { get; set; }

		/// <summary>
		/// Last trash change is used to store a point in time when an item was deleted from LP1/LP2 library
		/// and we have to sync this change with the server.
		/// </summary>
		public abstract DateTime? LastTrashChange { get; set; }

		/// <summary>
		/// Gets/sets the value indicating if a RatingDialog is shown.
		/// </summary>
		public abstract bool RatingDialogShown { get; set; }

		/// <summary>
		/// Gets/sets the date when the document was last modified.
		/// </summary>
		public abstract DateTime? LastModificationDate { get; set; }

		/// <summary>
		/// Gets/sets document presentation mode.
		/// If null simple mode is set.
		/// </summary>
		public abstract PresentationMode? PresentationMode { get; set; }

		/// <summary>
		/// Gets/sets the date of the first download of the version.
		/// </summary>
		public abstract DateTime? FirstDownloadDate { get; set; }

		#endregion

		#region Unlimited

		#region Line 1807
		/// <summary>
		/// For Unlimited, means whether the version is accessed only online,
		/// i.e. not stored on the system.
		/// </summary>
		public virtual bool IsUnlimited { get; set; }

        /// <summary>
		/// Gets the last access date.
		/// Version-level.
        /// </summary>
		public virtual DateTime? LastAccess
		{
			get { return lastAccess; }
			// Assigning does more than store the value: every assignment, including null, counts
			// as one access and may set StartDate.
			set { saveLastAccessDate( value ); }
		}

		/// <summary>
		/// Version-level saving mechanism.
		/// </summary>
		protected virtual void saveLastAccessDate( DateTime? date )
		{
            // increment JUST local analog
            this.AccessCount++;
            // AccessCount is zeroed on each sync, while TotalAccessCount keeps growing.
            TotalAccessCount++;

			// Set only on the first access, so later opens never move the start date.
			if( StartDate == null )
				StartDate = DateTime.Now;

			lastAccess = date;
		}


		/// <summary>
		/// Get the  number of accesses since last synchronization.
		/// Version-level.
		/// </summary>
		public virtual int AccessCount
		{
			get
			{
				return accessCount;
			}

			internal set
			{
				accessCount = value;
			}
		}


		/// <summary>
		/// Sets the access count for unlimited content to 0, the next synchro
		/// will send this value up to the server.
		/// </summary>
		public virtual void setAccessCountSynchronized()
		{
			accessCount = 0;
			// Uses the device clock, not a server time.
			LastMetaSync = DateTime.Now; // imprecise, but the server doesn't mind
		}

		/// <summary>
		/// Gets/sets the user rating, which is currently stored in the DB.
		/// </summary>
		public virtual int? UserRating
		{
			get
			{
				return rating;
			}
			set
			{
				rating = value;
				// The edit marker is refreshed on every assignment, even when the same rating is
				// set again.
				ratingUpdated( LastRatingSync );
			}
		}

		/// <summary>
		/// Indicates when the rating was last changed, it will be sent to the server.
		/// Value means miliseconds frim the moment of rating change, if <see cref="LastRatingSync"/> is less than the rating edit  date or NULL,
		/// then edit date = current date.
		/// Internal since it is undocumented and not very interesting for anyone else.
		/// </summary>
		public virtual long? UserRatingEdited
		{
			get
			{
				return ratingEdited;
			}
			internal set
			{
				ratingEdited = value;
			}
		}

		/// <summary>
		/// Updates the ratingEdited.
		/// </summary>
		protected virtual void ratingUpdated( DateTime? last )
		{
			//Server always regards current time if ratingEdited == null.
			if( last != null )
			{
				// Gives milliseconds elapsed since the last rating sync. A sync 90 seconds ago
				// gives 90000, and a LastRatingSync later than the current time gives a negative
				// value.
				long lastSyncLong = DateTime.Now.Ticks - last.Value.Ticks ; 
				ratingEdited = lastSyncLong / TimeSpan.TicksPerMillisecond;
			}
			else
				//last rating = default - not sync (value '1' selected to ensure rating is more than 0)
				ratingEdited = 1;
		}

		/// <summary>
		/// Resets the rating edit marker, the next synchro
		/// will send this value up to the server.
		/// </summary>
		public virtual void setRatingSynchronized()
		{
			// A null marker means no rating change is waiting to be sent.
			ratingEdited = null;
			LastRatingSync = DateTime.Now; // imprecise, but the server doesn't mind
		}

		/// <summary>
		/// Gets/sets the currently set progress.
		/// Value of this property is always between 0 and 100.
		/// </summary>
		public virtual int Progress
		{
			get
			{
				return progress;
			}
			set
			{
				// Clamps silently: -5 is stored as 0 and 150 as 100.
				progress = Math.Min( 100, Math.Max( 0, value ) );
			}
		}

		#endregion

		/// <summary>
		/// Checks whether regions has been updated, locks the mutex.
		/// </summary>
		protected ModifiedRegionInfo CheckRegionDataWasUpdated()
		{
			// Versions that are not Unlimited always report "not modified" without touching the
			// regions.
			var ri = new ModifiedRegionInfo { IsModified = false };
			if( !IsUnlimited )
				return ri;

			// Two locks are held: regionDataLock guards the field, and regions.Lock guards the
			// object's own data. Take them in this order everywhere, or two threads can block each
			// other.
			lock( regionDataLock )
			{
				// If no data was loaded, return. It is a right assumption,
				// since read positions can be updated only when loaded.
				if( regions == null )
					return ri;

				// Unlock must run only if Lock returned normally, so a throwing Lock does not lead
				// to an unmatched Unlock.
				bool lockAcquired = false;

				try
				{
					regions.Lock();
					lockAcquired = true;

					ri.IsModified = regions.IsDirty;
					if( ri.IsModified )
					{
						// The serialized data and the word count are read before
						// ResetCurrentSession, so the snapshot covers the session being closed.
						ri.Serialized = regions.Serialize();
						ri.NewWords = regions.CurrentSessionWordsRead;
						regions.ResetCurrentSession();
					}

					return ri;
				}
				finally
				{
					if( lockAcquired )
						regions.Unlock();
				}
			}
		}


		/// <summary>
		/// This class is used to pass data to lower layer of SaveChanges().
		/// </summary>
		protected class ModifiedRegionInfo
		{
			/// <summary>
			/// Gets/sets whether newRegions is valid (ie last save of regions failed).
			/// If IsModified is false, other props are undefined.
			/// </summary>
			public bool IsModified { get; set; }

			/// <summary>
			/// Gets/sets serialized region data. Stored in DB.
			/// Valid only if IsModified is true.
			/// </summary>
			public string Serialized { get; set; }

			/// <summary>
			/// Gets/sets number of newly collected words.
			/// Valid only if IsModified is true.
			/// </summary>
			public int NewWords { get; set; }

			/// <summary>
			/// Returns string representation for debugging.
			/// </summary>
			public override string ToString()
			{
				return String.Format( "Modified={0}, NewWords={1}", IsModified, NewWords );
			}
		}

	    /// <summary>
	    /// Returns the data of read regions. If data was not loaded previously, it is loaded here.
	    /// </summary>
	    public IReadRegions ReadRegionsData
	    {
	        get
	        {
	            lock (regionDataLock)
	            {
	                // Loaded lazily under the lock, so at most one ReadRegions instance is ever
	                // created per version.
	                if (regions == null )
	                {
	                    regions = new ReadRegions();
	                    regions.Parse( SerializedRegions, false );
	                }
	                return regions;
	            }
	        }
	    }

        #endregion

		/// <summary>
		/// Gets a version with the given id.
		/// Throws if antring goes wrong ;).
		/// </summary>
		public static VersionInfo getById(long id)
		{
			return mapping.getById( id );
		}

        /// <summary>
        /// Gets a version with the given id.
        /// Throws if antring goes wrong ;).
        /// </summary>
        public static VersionInfo getById(long id, Retrieval retrieval)
        {
            return mapping.getById(id, retrieval);
        }

		/// <summary>
		/// Gets the newest available version with the given document id.
		/// You refer to the latest version by a null value in Version field.
		/// </summary>
		public static VersionInfo getLatestVersion(long docId)
		{
			return mapping.getLatestVersion( docId );
		}

		/// <summary>
		/// Gets a specific version of the given document.
		/// Set version to null to get the latest version.
		/// Returns null if not found.
		/// </summary>
		public static VersionInfo getVersionInfo(long docId, long version)
		{
			return mapping.getVersionInfo( docId, version );
		}

		/// <summary>
		/// Returns true if a version with the given document id and version number exists.
		/// </summary>
		public static bool exists( long docId, long version )
		{
			return mapping.exists( docId, version );
		}

        /// <summary>
        /// Returns the content of Notepad, useful for storing the last position in it.
        /// More precisely, returns a VersionInfo instance of Notepad document.
        /// </summary>
        public static VersionInfo Notepad
        {
            get
            {
                return mapping.Notepad;
            }
        }

		/// <summary>
		/// Returns up to <paramref name="limit"/> latest versions (ordered by last read first).
		/// </summary>
		public static List<VersionInfo> getMostPopular( int offset, int limit )
		{
			// Platform extensions are left out; the order comes entirely from the combined sort
			// flags.
			return ItemSearch.FindAll( new SearchArgument {
				Limit = limit,
				Offset = offset,
				Order = ItemSortOrder.ACCESS_COUNT_DESC | ItemSortOrder.DATE_DOWNLOAD_DESC,
				OmitPlatformExtension = true
			} );
		}

		/// <summary>
		/// Returns up to <paramref name="limit"/> latest versions (ordered by last read first) since given date.
		/// </summary>
		public static List<VersionInfo> getMostPopular(int offset, int limit, DateTime since)
		{
			// Items are picked by access count, then the fetched page alone is re-sorted below by
			// LastAccess.
			List<VersionInfo> list = ItemSearch.FindAll( new SearchArgument {
				Limit = limit,
                Offset = offset,
				OnlyAccessedAfter = since,
				Order = ItemSortOrder.ACCESS_COUNT_DESC,
				OmitPlatformExtension = true
			} );

            //Sort
            list.Sort(delegate(VersionInfo v1, VersionInfo v2) 
            {
                // The tick difference is reduced with Math.Sign instead of being cast to int,
                // which could overflow. The factor -1 puts the newest access first.
                long diff = v1.LastAccess.Value.Ticks - v2.LastAccess.Value.Ticks;
                return -1 * Math.Sign(diff);
            });
		    return list;
		}

		/// <summary>
		/// Returns up to <paramref name="limit"/> latest versions (ordered by last read first) since given date.
		/// </summary>
		public static int getMostPopularCount( int offset, int limit, DateTime since )
		{
			// Only the matching items are counted, so the sort order plays no part here.
			return ItemSearch.TotalMatchingItems(
				new SearchArgument {
					Limit = limit,
					Offset = offset,
					OnlyAccessedAfter = since,
				} );
		}

		/// <summary>
		/// Returns versions which are not indexed in full text search database.
		/// Document not indexed can not be search with full text search query, even though it has totally
		/// valid metadata (title, author)!
		/// </summary>
		public static List<VersionInfo> getNonIndexed()
		{
			return mapping.getNonIndexed();
		}

		/// <summary>
		/// Returns versions which are not indexed in full text search database.
		/// Document not indexed can not be search with full text search query, even though it has totally
		/// valid metadata (title, author)!
		/// </summary>
		public static int getNonIndexedCount()
		{
			return mapping.getNonIndexedCount();
		}

		/// <summary>
		/// Returns the count of versions that were possitively not accessed.
		/// A NULL value in MAX(StartDate) means no calculation was ever made.
		/// </summary>
		/// <param name="categoryId">Number of not accessed versions for this category or subcategories.</param>
		public static int getNeverAccessedCount( long? categoryId )
		{
			return mapping.getNeverAccessedCount( categoryId );
		}

		/// <summary>
		/// Deletes this version with all the content. Returns false if
		/// this is the last available version which can't be deleted.
		///
		/// The version instance is invalidated after this method is called
		/// and should not be further used.
		///
		/// If the ver.Version is given, the version of the given number will be deleted. Not necessarily
		/// the one that is pointed by ver.Version!
		/// </summary>
		public static bool delete( VersionInfo ver )
		{
			return mapping.delete( ver );
		}


		/// <summary>
		/// Deletes this version with all the content. Returns false if
		/// this is the last available version which can't be deleted.
		/// </summary>
		/// <param name="id">Version id of this document that will be deleted.</param>
		/// <param name="docId">Document id for given version id.</param>
		public static bool delete( long id, long docId )
		{
			return mapping.delete( id, docId );
		}

		/// <summary>
		/// Updates versions to be up to date with available version number.
		/// </summary>
		public static void setUpToDate()
		{
			mapping.setUpToDate();
		}

		/// <summary>
		/// Returns all the versions that do not have content.
		/// This is a weird situation but we need to live with that...
		/// </summary>
		/// <returns>Versions that do not have content.</returns>
		public static List<VersionInfo> getNoContentVersions()
		{
			return mapping.getNoContentVersions();
		}

		/// <summary>
		/// Removes all unlimited documents that are not-up-to-date.
		/// </summary>
		public static void RemoveAllUnlimited()
        {
            mapping.RemoveAllUnlimited();
        }

		/// <summary>
		/// Gets/sets whether no update is available.
		/// If a version inherits from this one, a negative value means 
		/// that this version should be removed. 
		/// A zero value is the most frequent one.
		/// </summary>
		public abstract long AvailableVersion { get; set; }

		/// <summary>
		/// Marks this version or all the contents as downloaded completely.
		/// </summary>
		/// <remarks>
		/// Does not save the changes.
		/// </remarks>
		public abstract void SetDownloadedWhole();

		/// <summary>
		/// Marks this version or all of its contents as downloaded none.
		/// </summary>
		/// <remarks>
		/// Does not save the changes.
		/// </remarks>
		public abstract void SetDownloadedNone();

		/// <summary>
		/// Gets whether this version has an update available.
		/// </summary>
		public bool IsUpdateAvailable
		{
			// AvailableVersion is usually 0, which never exceeds a positive Version, so no update
			// is reported in that case.
			get { return AvailableVersion > Version; }
		}

		/// <summary>
		/// Compares the given version info to check which one is newer.
		/// </summary>
		public bool isNewerThan( VersionInfo vi )
		{
			// A null argument counts as older, so any version is newer than nothing.
			return vi == null || vi.Version < Version;
		}

		/// <summary>
		/// Saves the Audio Mapping object.
		/// </summary>
		public void SaveAudioMapping(Stream input)
		{
			// The output stream is opened for writing and disposed by the using block. The input
			// stream stays open and remains the caller's to dispose.
			using( var output = OpenAudioMapping( true ) )
				input.CopyTo( output );
		}

		/// <summary>
		/// Returns the Audio Mapping object.
		/// </summary>
		public OptimizedAudioMeta OpenAudioMapping()
		{
			// The returned object wraps an open file stream, so the caller must dispose it.
			return new OptimizedAudioMeta( new BufferedStream(OpenAudioMapping( false )), 3 );
		}

		/// <summary>
		/// The implementation must return stream to the mapping.
		/// </summary>
		/// <param name="allowWrite">Open mapping for writing? Only a one concrete document has the right to do this.</param>
		/// <returns>Stream reference to the mapping file.</returns>
		protected abstract Stream OpenAudioMapping( bool allowWrite );


		/// <summary>
		/// Returns false, if the document has not file with text
		/// </summary>
		public bool IsEpub
		{
			// HasFlag is also true for combined values, so a version can be both IsEpub and
			// IsAudio.
			get { return ContentType.HasFlag( ContentType.EPUB ); }
		}

		/// <summary>
		/// Returns false if the document has no voice.mp3 file 
		/// </summary>
		public bool IsAudio
		{
			get { return ContentType.HasFlag( ContentType.AUDIO ); }
		}

		/// <summary>
		/// Returns true, if the document has linked audiobook or epub
		/// </summary>
		public bool IsSynchrobook
		{
            // This needs only the type flag and the linked id; the linked instance itself may
            // still be null, which is why SetReadState and SetUserRating check it.
            get { return (IsEpub && LinkedAudiobookVersionId.HasValue) || (IsAudio && LinkedEbookVersionId.HasValue); }
		}

		/// <summary>
		/// Removes the mapping from the disk.
		/// </summary>
		public void RemoveMapping()
		{
			if(File.Exists(MappingFileFullPath))
				File.Delete(MappingFileFullPath);
		}

		/// <summary>
		/// Gets the absolute path of map file.
		/// </summary>
		protected string MappingFilePath
		{
			get { return mappingFilePath; }
			set
			{
				// The value is relative to DocumentFolder. Comparing the combined path skips
				// re-flagging when nothing changes; a rooted value replaces the folder entirely.
				if (Path.Combine(Config.Instance.DocumentFolder, value) == mappingFilePath)
					return;

				mappingFilePath = Path.Combine(Config.Instance.DocumentFolder, value);
				// Marks the audio data as retrieved, so it is treated as part of this instance's
				// loaded fields.
				retrievedFields |= Retrieval.AUDIO_DATA;
			}
		}

		/// <summary>
		/// Gets the absolute path of map file.
		/// </summary>
		protected string MappingFileFullPath
		{
			get { return MappingFilePath; }
		}

		/// <summary>
		/// Sets date of end of readig to null
		/// </summary>
		/// <returns>True if EndDate was not null</returns>
		public bool MarkAsUnread()
		{
			// Returning early avoids a save and an extra counted access when the version is
			// already unread.
			if (EndDate == null)
				return false;

			//set end date as null
			DateTime? endDate = null;
			SetReadState(endDate);
			return true;
		}

		/// <summary>
		/// Sets date of end of readig to DateTime.Now
		/// </summary>
		/// <returns>True if EndDate was null</returns>
		public bool MarkAsRead()
		{
			if (EndDate != null)
				return false;

			SetReadState(DateTime.Now);
			return true;
		}

		/// <summary>
		/// Sets date of end of readig
		/// </summary>
		/// <param name="readDateTime">Date of end of reading. Null if not completed.</param>
		private void SetReadState(DateTime? readDateTime)
		{
			//Set end date for this version
			EndDate = readDateTime;
			// This goes through the LastAccess setter, so marking a version read or unread also
			// increments both access counters.
			LastAccess = DateTime.Now;

			VersionInfo linkedVersion = null;

            // When ContentType has both the audio and the EPUB flag, the audio branch wins and the
            // linked ebook is chosen.
            if (IsAudio && IsSynchrobook && LinkedEbook != null)
                linkedVersion = LinkedEbook;
            else if (IsEpub && IsSynchrobook && LinkedAudiobook != null)
                linkedVersion = LinkedAudiobook;

			// The linked version gets only EndDate, not LastAccess, and is saved before this one.
			if (linkedVersion != null)
			{
				//Set end date for linked version
				linkedVersion.EndDate = EndDate;
				//Save changes in database
				linkedVersion.save();
			}

			save();
		}

		/// <summary>
		/// Sets user's rating for version. In case of synchron book also sets rating for linked version.
		/// </summary>
		/// <param name="userRating">Rating given by user</param>
		public void SetUserRating(int userRating)
		{
			UserRating = userRating;

			VersionInfo linkedVersion = null;

            if (IsAudio && IsSynchrobook && LinkedEbook != null)
                linkedVersion = LinkedEbook;
            else if (IsEpub && IsSynchrobook && LinkedAudiobook != null)
                linkedVersion = LinkedAudiobook;

		    if (linkedVersion != null)
			{
				//Set user rating for linked version
				linkedVersion.UserRating = UserRating;
                // The linked version is marked as shown so it does not ask for a rating again;
                // this version's own flag is left untouched.
                linkedVersion.RatingDialogShown = true;
				//Save changes in database
				linkedVersion.save();
			}

			save();
		}

		/// <summary>
		/// Gets the order date of the version.
		/// </summary>
		public virtual DateTime OrderDate
		{
			get
			{
				// Returns the later of the two dates; a null modification date falls back to
				// DownloadDate.
				if (LastModificationDate != null &&
					LastModificationDate.Value > DownloadDate)
					return LastModificationDate.Value;
				return DownloadDate;
			}
		}
	}
}
