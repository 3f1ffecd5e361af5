/*
 * Carries a list of archive issue rows together with total count, publication id and name, and
 * currency kept in the inherited store. The issue list is packed under ARCHIVE_ITEMS by ToStream
 * just before the base writes, and the reading constructor unpacks it after the base has parsed
 * the store.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue.New
{
	/// <summary>
	/// Lista wierszy zawierajaca informacje o archiwalnych wydaniach
	/// </summary>
	public class ArchiveIssuesNewResponse : ACatalogueNewResponse
	{
		public ArchiveIssuesNewResponse()
		{
			this.Type = CatalogueResponsesTypes.ARCHIVE_CONTENT_RESPONSE;
		}

		public ArchiveIssuesNewResponse(BinaryReader input) : base(input)
		{
			var ser = this.GetBinary( CatalogueData.ARCHIVE_ITEMS );
			if (ser != null)
			{
				this.DeserializeItems( ser );
			}
		}

		public override void ToStream(BinaryWriter writer)
		{
			this.PutBinary( CatalogueData.ARCHIVE_ITEMS, this.SerializeItems() );
			base.ToStream(writer);
		}

		#region items
		/// <summary>
		/// Issues of the current response; ItemCount counts only these, while TotalItemCount is a
		/// separate stored value.
		/// </summary>
		private List<ItemDescriptionNew> issues = new List<ItemDescriptionNew>();

		public ItemDescriptionNew[] Items
		{
			get
			{
				// Returns a copy, so changes to the array do not reach the list.
				return this.issues.ToArray();
			}
		}

		public void Add(ItemDescriptionNew item)
		{
			this.issues.Add( item );
		}

		public int ItemCount
		{
			get
			{
				return this.issues.Count;
			}
		}

		public int TotalItemCount
		{
			get
			{
				return this.GetInt( CatalogueData.ARCHIVE_TOTAL_ISSUES );
			}
			set
			{
				this.PutInt( CatalogueData.ARCHIVE_TOTAL_ISSUES, value );
			}
		}

		public long SynId
		{
			get
			{
				return this.GetLong( CatalogueData.SYN_ID );
			}
			set
			{
				this.PutLong( CatalogueData.SYN_ID, value );
			}
		}
		public string SynName
		{
			get
			{
				return this.GetString( CatalogueData.SYN_NAME );
			}
			set
			{
				this.PutString( CatalogueData.SYN_NAME, value );
			}
		}


		public string Currency
		{
			get
			{
				return this.GetString( CatalogueData.CURRENCY );
			}
			set
			{
				this.PutString( CatalogueData.CURRENCY, value );
			}
		}

		private byte[] SerializeItems()
		{
			using (var baos   = new MemoryStream())
				using (var output = new BinaryWriter(baos))
		{
			// Layout is an Int32 count followed by each item's bytes with no length prefix, so
			// reading depends on each item consuming exactly its own bytes.
			output.Write(this.issues.Count);
			foreach (var i in this.issues)
			{
				var ser = i.ToByteArray();
				// Writes the raw bytes of the item.
				output.Write( ser, 0, ser.Length );
			}

			return baos.ToArray();
		}
		}

		private void DeserializeItems(byte[] data)
		{
			using (var bais = new MemoryStream( data ))
			using (var input = new BinaryReader( bais ))
			{
				// Count is read as Int32 to match SerializeItems; each ItemDescriptionNew
				// continues from where the previous one stopped in the shared reader.
				var items = input.ReadInt32();
				for (int i = 0; i < items; i++)
				{
					var issue = new ItemDescriptionNew( input );
					this.issues.Add( issue );
				}
			}
		}
		#endregion

	}
}
