/*
 * Builds, reads and writes a catalogue genre response whose entries each hold a 64-bit id, a
 * 32-bit count and a name. Entries come from add or from a BinaryReader. ToStream writes the base
 * fields, then the entry count, then each entry in list order. Length adds up the sizes of those
 * same fields, so it must change whenever the write layout does.
 */
using System.IO;
using System.Collections.Generic;

namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue
{
    public class GenreCountResponse : AbstractCatalogueResponse
    {
        public GenreCountData this[int idx]
        {
            get { return data[idx]; }
        }

        /// <summary>
        /// ToArray copies the list, so changes to the returned array do not reach the stored
        /// entries.
        /// </summary>
        public GenreCountData[] Genres { get { return data.ToArray(); } }

        /// <summary>
        /// Scans the entries in order and returns false when there are none.
        /// </summary>
        public bool ContainsGenre(long id)
        {
            foreach (GenreCountData info in data)
            {
                if (info.GenreId == id) return true;
            }
            return false;
        }

        public int GenreCount { get; protected set; }

        public override uint Length
        {
            get
            {
                // This covers only the fields written after base.ToStream; two genres whose names
                // take 5 and 7 bytes give 4 + 24 + 12 = 40.
                uint res = 4; //GenreCount
                foreach (GenreCountData info in data)
                {
                    res += 12; //GenreId + Count
                    res += (uint)getStringLength(info.GenreName);
                }
                return res;
            }
            protected set { base.Length = value; }
        }

        private List<GenreCountData> data = new List<GenreCountData>();

        public void add(long genreId, int count, string name)
        {
            add(new GenreCountData() { GenreId = genreId, Count = count, GenreName = name });
        }
        public void add(GenreCountData info)
        {
            data.Add(info);
            GenreCount++;
        }

        public GenreCountResponse()
        {
            Type = (short)Enums.Commands.CATALOGUE_GENRES;
        }
        public GenreCountResponse(BinaryReader reader)
            : base()
        {
            // Entries go straight into the list because GenreCount already holds the stream's
            // value, and add would count each entry again.
            GenreCount = reader.ReadInt32();
            for (int i = 0; i < GenreCount; i++)
            {
                long id = reader.ReadInt64();
                int count = reader.ReadInt32();
                string name = ReadString(reader);
                data.Add(new GenreCountData { GenreId = id, Count = count, GenreName = name });
            }
        }

        public override void ToStream(BinaryWriter writer)
        {
            base.ToStream(writer);
            writer.Write(data.Count);
            foreach (GenreCountData info in data)
            {
                writer.Write(info.GenreId);
                writer.Write(info.Count);
                writeString(writer, info.GenreName);
            }
            writer.Flush();
        }
    }
}
