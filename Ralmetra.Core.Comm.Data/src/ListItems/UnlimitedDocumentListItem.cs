/*
 * Describes a subscription library item. Every property except OriginPublisher lives in one
 * SerializableMap, keyed by the numbers of the private DocItemData enum. The subclass payload is
 * therefore just that map: reading and writing delegate to it, and Length adds its byte count to
 * the base size. Values are converted on the way in and out: dates as ticks, durations as whole
 * milliseconds, enums as ints, and some nullable values through sentinels.
 */
using System;
using System.IO;

namespace Ralmetra.Core.Comm.Data.ListItems
{
	/// <summary>
	/// Unlimited library subscription item
	/// </summary>
	public class UnlimitedDocumentListItem : AbstractListItem
	{
		/// <summary>
		/// The single store behind the properties; its serialized size feeds Length.
		/// </summary>
		private readonly SerializableMap map = new SerializableMap();

		public override int Length
		{
			get { return base.Length + map.ByteLength; }
		}

		protected internal override DocType DocumentType
		{
			get { return DocType.UNLIMITED; }
		}

		public override string Description
		{
			get { return map.GetString((int)DocItemData.DESCRIPTION); }
			set { map.PutString((int)DocItemData.DESCRIPTION, value); }
		}

		public override long Id
		{
			get { return map.GetLong((int)DocItemData.ID); }
			set { map.PutLong((int)DocItemData.ID, value); }
		}

		public override string Name
		{
			get { return map.GetString((int)DocItemData.NAME); }
			set { map.PutString((int)DocItemData.NAME, value); }
		}

		public override int Size
		{
			get { return map.GetInt((int)DocItemData.SIZE); }
			set { map.PutInt((int)DocItemData.SIZE, value); }
		}

		public override long Version
		{
			get { return map.GetLong((int)DocItemData.VERSION); }
			set { map.PutLong((int)DocItemData.VERSION, value); }
		}

		public override string Publisher
		{
			get { return map.GetString((int)DocItemData.PUBLISHER); }
			set { map.PutString((int)DocItemData.PUBLISHER, value); }
		}

		public string Language
		{
			get { return map.GetString((int)DocItemData.LANGUAGE); }
			set { map.PutString((int)DocItemData.LANGUAGE, value); }
		}

		public override string CategoryName
		{
			get { return map.GetString((int)DocItemData.CATEGORY_NAME); }
			set { map.PutString((int)DocItemData.CATEGORY_NAME, value); }
		}

		public string CategoryDescription
		{
			get { return map.GetString((int)DocItemData.CATEGORY_DESCRIPTION); }
			set { map.PutString((int)DocItemData.CATEGORY_DESCRIPTION, value); }
		}

		public override string IssueName
		{
			get { return map.GetString((int)DocItemData.ISSUE_NAME); }
			set { map.PutString((int)DocItemData.ISSUE_NAME, value); }
		}

		public string DownloadUrl
		{
			get { return map.GetString((int)DocItemData.DOWNLOAD_URL); }
			set { map.PutString((int)DocItemData.DOWNLOAD_URL, value); }
		}

		public override DateTime PublishDate
		{
			// Stored as ticks and rebuilt with new DateTime, so the DateTime Kind is not kept.
			get { return new DateTime(map.GetLong((int)DocItemData.PUBLISH_DATE)); }
			set { map.PutLong((int)DocItemData.PUBLISH_DATE, value.Ticks); }
		}

		public override long CategoryId
		{
			get { return map.GetLong((int)DocItemData.CATEGORY_ID); }
			set { map.PutLong((int)DocItemData.CATEGORY_ID, value); }
		}

		public override DocumentContentType ContentType
		{
			// Stored as its int value; on the way out, an int with no matching member still casts
			// without error.
			get { return (DocumentContentType)map.GetInt((int)DocItemData.CONTENT_TYPE); }
			set { map.PutInt((int)DocItemData.CONTENT_TYPE, (int)value); }
		}

		public override bool IsHybrid
		{
			get { return map.GetBool((int)DocItemData.HYBRID); }
			set { map.PutBool((int)DocItemData.HYBRID, value); }
		}

		public override bool IsUnlimited
		{
			get { return map.GetBool((int)DocItemData.UNLIMITED); }
			set { map.PutBool((int)DocItemData.UNLIMITED, value); }
		}

		public override bool IsDrm
		{
			get { return map.GetBool((int)DocItemData.DRM); }
			set { map.PutBool((int)DocItemData.DRM, value); }
		}

		public override byte[] DrmKey
		{
			get { return map.GetItem((int)DocItemData.DRM_KEY); }
			set { map.PutItem((int)DocItemData.DRM_KEY, value); }
		}

		public override byte[] DrmIv
		{
			get { return map.GetItem((int)DocItemData.DRM_IV); }
			set { map.PutItem((int)DocItemData.DRM_IV, value); }
		}

		public override int RalmetraPageCount
		{
			get { return map.GetInt((int)DocItemData.RALMETRA_PAGE_COUNT); }
			set { map.PutInt((int)DocItemData.RALMETRA_PAGE_COUNT, value); }
		}

		public override long WordsCount
		{
			get { return map.GetLong((int)DocItemData.WORDS_COUNT); }
			set { map.PutLong((int)DocItemData.WORDS_COUNT, value); }
		}

		public bool IsAlreadyDownloaded
		{
			get { return map.GetBool((int)DocItemData.IS_ALREADY_DOWNLOADED); }
			set { map.PutBool((int)DocItemData.IS_ALREADY_DOWNLOADED, value); }
		}

		public long? LinkedEbookId
		{
			get
			{
				// -1, passed as the fallback to GetLong, means no linked ebook. Setting null
				// stores a null item under the key.
				var id = map.GetLong((int)DocItemData.LINKED_EBOOK_ID, -1);
				if (id != -1) return id;
				return null;
			}
			set
			{
				if (!value.HasValue)
				{
					map.PutItem((int)DocItemData.LINKED_EBOOK_ID, null);
					return;
				}

				map.PutLong((int)DocItemData.LINKED_EBOOK_ID, value.Value);
			}
		}

		public long? LinkedAudioId
		{
			get
			{
				// Same -1 convention as LinkedEbookId.
				var id = map.GetLong((int)DocItemData.LINKED_AUDIO_ID, -1);
				if (id != -1) return id;
				return null;
			}
			set
			{
				if (!value.HasValue)
				{
					map.PutItem((int)DocItemData.LINKED_AUDIO_ID, null);
					return;
				}

				map.PutLong((int)DocItemData.LINKED_AUDIO_ID, value.Value);
			}
		}

		public bool HasSyncedAudio
		{
			get { return map.GetBool((int)DocItemData.IS_AUDIO_AVAILABLE); }
			set { map.PutBool((int)DocItemData.IS_AUDIO_AVAILABLE, value); }
		}

		public bool SyncedAudioIsArtificial
		{
			get { return map.GetBool((int)DocItemData.LINKED_AUDIO_IS_ARTIFICIAL); }
			set { map.PutBool((int)DocItemData.LINKED_AUDIO_IS_ARTIFICIAL, value); }
		}

		public string SyncedAudioVoiceName
		{
			get { return map.GetString((int)DocItemData.LINKED_AUDIO_VOICE); }
			set { map.PutString((int)DocItemData.LINKED_AUDIO_VOICE, value); }
		}

		public TimeSpan SyncedAudioDuration
		{
			// Kept as whole milliseconds; the setter's cast drops any fraction, so 1.7 ms is
			// stored as 1.
			get { return TimeSpan.FromMilliseconds(map.GetLong((int)DocItemData.LINKED_AUDIO_DURATION)); }
			set { map.PutLong((int)DocItemData.LINKED_AUDIO_DURATION, (long)value.TotalMilliseconds); }
		}

		public string AudioVoiceName
		{
			get { return map.GetString((int)DocItemData.AUDIO_VOICE_NAME); }
			set { map.PutString((int)DocItemData.AUDIO_VOICE_NAME, value); }
		}

		public bool IsArtificialAudio
		{
			get { return map.GetBool((int)DocItemData.AUDIO_IS_ARTIFICIAL); }
			set { map.PutBool((int)DocItemData.AUDIO_IS_ARTIFICIAL, value); }
		}

		public bool? IsInTrash
		{
			get
			{
				// Packs three states in one byte: 0 is false, 1 is true, 2 is unknown. 2 is also
				// the fallback passed to GetByte, and any other stored byte throws.
				var isInTrash = map.GetByte((int)DocItemData.IS_IN_TRASH, 2);

				switch (isInTrash)
				{
					case 0:
						return false;
					case 1:
						return true;
					case 2:
						return null;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			set
			{
				// Null writes 2 rather than removing the key.
				byte isInTrash = 2;
				if(value.HasValue)
					isInTrash = (byte)(value.Value ? 1 : 0);

				map.PutByte((int)DocItemData.IS_IN_TRASH, isInTrash);
			}
		}

		public TimeSpan AudioDuration
		{
			// Same millisecond storage as SyncedAudioDuration.
			get { return TimeSpan.FromMilliseconds(map.GetLong((int)DocItemData.AUDIO_DURATION)); }
			set { map.PutLong((int)DocItemData.AUDIO_DURATION, (long)value.TotalMilliseconds); }
		}

		public string CoverUrl
		{
			get { return map.GetString((int)DocItemData.COVER_URL); }
			set { map.PutString((int)DocItemData.COVER_URL, value); }
		}

		public string PlayerCoverUrl
		{
			get { return map.GetString((int)DocItemData.PLAYER_COVER_URL); }
			set { map.PutString((int)DocItemData.PLAYER_COVER_URL, value); }
		}

		/// <summary>
		/// A plain property outside the map, so writeSubclassData does not write it.
		/// </summary>
		public string OriginPublisher { get; set; }

		public string NextPageToken
		{
			get => map.GetString((int)DocItemData.NEXT_PAGE_TOKEN);
			set => map.PutString((int)DocItemData.NEXT_PAGE_TOKEN, value);
		}


		public override bool IsLibraryUnlimited
		{
			get => map.GetBool((int)DocItemData.IS_LIBRARY_UNLIMITED);
			set => map.PutBool((int)DocItemData.IS_LIBRARY_UNLIMITED, value);
		}

		public UnlimitedDocumentListItem()
		{
		}

		public UnlimitedDocumentListItem(byte[] raw)
			: base(raw)
		{
		}

		protected internal UnlimitedDocumentListItem(Stream input)
			: base(input)
		{
		}

		/// <summary>
		/// The whole payload is the map, so a new map-backed property serializes with no change
		/// here.
		/// </summary>
		protected override void writeSubclassData(BinaryWriter writer)
		{
			map.ToStream(writer);
		}

		protected override void readSubclassData(BinaryReader reader)
		{
			map.DeserializeDictionary(reader);
		}

		/// <summary>
		/// These numbers are the keys written into the map. Changing or reusing one would make
		/// stored data read into the wrong property.
		/// </summary>
		private enum DocItemData
		{
			PUBLISHER = 0,
			LANGUAGE = 1,
			CATEGORY_NAME = 2,
			CATEGORY_DESCRIPTION = 3,
			PUBLISH_DATE = 4,
			ISSUE_NAME = 5,
			DOWNLOAD_URL = 6,
			CATEGORY_ID = 7,
			CONTENT_TYPE = 8,
			HYBRID = 9,
			ID = 10,
			NAME = 11,
			SIZE = 12,
			VERSION = 13,
			DESCRIPTION = 14,
			UNLIMITED = 15,
			DRM = 16,
			DRM_KEY = 17,
			DRM_IV = 18,
			RALMETRA_PAGE_COUNT = 19,
			LINKED_EBOOK_ID = 20,
			IS_AUDIO_AVAILABLE = 21,
			AUDIO_VOICE_NAME = 22,
			AUDIO_IS_ARTIFICIAL = 23,
			AUDIO_DURATION = 24,
			LINKED_AUDIO_DURATION = 25,
			LINKED_AUDIO_VOICE = 26,
			LINKED_AUDIO_IS_ARTIFICIAL = 27,
			LINKED_AUDIO_ID = 28,
			WORDS_COUNT = 29,
			IS_ALREADY_DOWNLOADED = 30,
			COVER_URL = 31,
			IS_IN_TRASH = 32,
			PLAYER_COVER_URL = 33,
			NEXT_PAGE_TOKEN = 34,
			IS_LIBRARY_UNLIMITED = 35
		}
	}
}
