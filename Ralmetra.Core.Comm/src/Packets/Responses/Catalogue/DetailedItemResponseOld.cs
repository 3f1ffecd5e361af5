/*
 * Gives the full description of one catalogue item, adding publishing, rating and category data to
 * the inherited item fields. The reader constructor and ToStream handle the same sequence: three
 * ids, six strings, the genre id, two more strings, two ints and the publish date. Length totals
 * that sequence.
 */
namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue {
    using System;
    using System.IO;

    public class DetailedItemResponseOld : ItemDescription {
        public System.DateTime PublishDate {
            get;
            set;
        }

        public long GenreId {
            get;
            set;
        }

        public string ContentProvider {
            get;
            set;
        }

        public string Publisher {
            get;
            set;
        }

        public int Rating {
            get;
            set;
        }

        public int ReviewCount {
            get;
            set;
        }

        public long CategoryId {
            get;
            set;
        }

        /// <summary>
        /// The fixed part is 48 bytes: 8 for GenreId, 4 each for Rating and ReviewCount, and 8 each
        /// for Id, Version, CategoryId and the date's ticks. The rest is the encoded strings.
        /// </summary>
        public override uint Length {
            get {
                return (uint)(getStringLength(CoverUrl) + getStringLength(Title) +
                          getStringLength(Author) + getStringLength(Description) +
                          getStringLength(Price) + 8 + getStringLength(Currency) +
                          getStringLength(ContentProvider) + getStringLength(Publisher) +
                          4 + 4 + 8 + 8 + 8 + 8);
            }
            protected set {
                base.Length = value;
            }
        }

        public DetailedItemResponseOld() {
            Type = (short)Enums.Commands.CATALOGUE_LITE_ITEM;
        }

        /// <summary>
        /// Field order here must match ToStream exactly. Any change to one side has to be made on
        /// the other.
        /// </summary>
        public DetailedItemResponseOld(BinaryReader reader) {
            Id = reader.ReadInt64();
            Version = reader.ReadInt64();
            CategoryId = reader.ReadInt64();
            CoverUrl = ReadString(reader);
            Title = ReadString(reader);
            Author = ReadString(reader);
            Description = ReadString(reader);
            Price = ReadString(reader);
            Currency = ReadString(reader);
            GenreId = reader.ReadInt64();
            ContentProvider = ReadString(reader);
            Publisher = ReadString(reader);
            Rating = reader.ReadInt32();
            ReviewCount = reader.ReadInt32();
            // The date travels as DateTime ticks only. Its Kind is not sent, so a value read back
            // has Kind Unspecified.
            long dt = reader.ReadInt64();
            PublishDate = new DateTime(dt);
        }

        public override void ToStream(BinaryWriter writer) {
            base.ToStream(writer);
            writer.Write(Id);
            writer.Write(Version);
            writer.Write(CategoryId);
            writeString(writer, CoverUrl);
            writeString(writer, Title);
            writeString(writer, Author);
            writeString(writer, Description);
            writeString(writer, Price);
            writeString(writer, Currency);
            writer.Write(GenreId);
            writeString(writer, ContentProvider);
            writeString(writer, Publisher);
            writer.Write(Rating);
            writer.Write(ReviewCount);
            writer.Write(PublishDate.Ticks);
            writer.Flush();
        }
    }
}
