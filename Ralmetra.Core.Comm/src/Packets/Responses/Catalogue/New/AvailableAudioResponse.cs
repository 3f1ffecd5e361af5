using System;
using System.IO;
using System.Collections.Generic;

namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue.New
{
	public class AvailableAudioData : ACatalogueNewResponse
	{
		/// <summary>
		/// Store keys for one audio entry. Values after AudioId follow declaration order, so
		/// inserting or reordering members shifts the keys of later ones and changes the wire data.
		/// </summary>
		private enum Fields
		{
			AudioId = 0,
			LectorName,
			IsArtificial,
			NeedsGeneration,
			IsUnlimited,
			WaitingForAudio,
		}

		public AvailableAudioData()
		{
		}

		/// <summary>
		/// Reads the entry's fields from a reader shared with the other items, so the next entry
		/// starts where this one ended.
		/// </summary>
		internal AvailableAudioData(BinaryReader br)
		{
			this.DeserializeDictionary( br );
		}

		public long AudioId
		{
			get { return this.GetLong( (ushort)Fields.AudioId ); }
			set { this.PutLong( (ushort)Fields.AudioId, value ); }
		}

		public string LectorName
		{
			get { return this.GetString( (ushort)Fields.LectorName ); }
			set { this.PutString( (ushort)Fields.LectorName, value ); }
		}

		public bool IsArtificial
		{
			get { return this.GetBool( (ushort)Fields.IsArtificial ); }
			set { this.PutBool( (ushort)Fields.IsArtificial, value ); }
		}

		public bool NeedsGeneration
		{
			get { return this.GetBool( (ushort)Fields.NeedsGeneration ); }
			set { this.PutBool( (ushort)Fields.NeedsGeneration, value ); }
		}

		public bool WaitingForAudioGeneration
		{
			get { return this.GetBool( (ushort)Fields.WaitingForAudio ); }
			set { this.PutBool( (ushort)Fields.WaitingForAudio, value ); }
		}

		public bool IsUnlimited
		{
			get { return this.GetBool( (ushort)Fields.IsUnlimited ); }
			set { this.PutBool( (ushort)Fields.IsUnlimited, value ); }
		}

		public override String ToString()
		{
			return String.Format( "audio id={0}, tts={1}, lector={2}", this.AudioId, this.IsArtificial, this.LectorName );
		}
	}

	public sealed class AvailableAudioResponse : ACatalogueNewResponse
	{
		/// <summary>
		/// Entries packed into the ITEMS key by ToStream and filled from it by the reading
		/// constructor.
		/// </summary>
		private readonly List<AvailableAudioData> items = new List<AvailableAudioData>();


		/// <summary>
		/// A null array throws ArgumentNullException; an empty array gives a response with no
		/// entries.
		/// </summary>
		public AvailableAudioResponse(AvailableAudioData[] data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data");
			}
			this.Type = CatalogueResponsesTypes.AVAILABLE_AUDIO_RESPONSE;
			this.items.AddRange(data);
		}

		public AvailableAudioResponse(BinaryReader input) : base(input) 
		{
			// Entries are unpacked only after base(input) has parsed the store.
			var ser = this.GetBinary( CatalogueData.ITEMS );
			if (ser != null)
			{
				this.DeserializeItems( ser );
			}
		}

		public override void ToStream(BinaryWriter writer)
		{
			// Must come before base.ToStream so the packed entries are written with the rest of
			// the store.
			this.PutBinary( CatalogueData.ITEMS, this.SerializeItems() );
			base.ToStream(writer);
		}

		public AvailableAudioData[] Items
		{
			get
			{
				// Returns a copy; Add and Clear are the ways to change the list.
				return this.items.ToArray();
			}
		}

		public void Add(AvailableAudioData item)
		{
			this.items.Add( item );
		}

		public void Clear()
		{
			this.items.Clear();
		}

		public int ItemCount
		{
			get
			{
				return this.items.Count;
			}
		}

		private byte[] SerializeItems()
		{
			using (var baos   = new MemoryStream())
			using (var output = new BinaryWriter(baos))
			{
				// Layout is an Int32 count then each entry's raw bytes with no length prefix;
				// DeserializeItems reads back in this order.
				output.Write( this.items.Count );
				foreach (var item in this.items)
				{
					var ser = item.ToByteArray();
					output.Write( ser );
				}

				return baos.ToArray();
			}
		}

		private void DeserializeItems(byte[] data)
		{
			using (var bais  = new MemoryStream(data))
			using (var input = new BinaryReader(bais))
			{
				// Count must match the Int32 written by SerializeItems.
				var itemsCount = input.ReadInt32();
				for (int i = 0; i < itemsCount; i++)
				{
					var item = new AvailableAudioData( input );
					this.items.Add( item );
				}
			}
		}
	}
}
