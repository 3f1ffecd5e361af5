/*
 * Builds, reads and writes the catalogue genre response in a layout without names: a 32-bit entry
 * count, then 12-byte entries of a 64-bit id and a 32-bit count. Entries come from add or from a
 * BinaryReader. ToStream writes them in list order after the base fields.
 */
using System.IO;
using System.Collections.Generic;

namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue
{
    public class GenreCountResponseOld : AbstractCatalogueResponse
    {
        public GenreCountDataOld this[int idx]
        {
            get { return data[idx]; }
        }

        public bool ContainsGenre(long id)
        {
            foreach (GenreCountDataOld info in data)
            {
                if (info.GenreId == id) return true;
            }
            return false;
        }

        public int GenreCount { get; protected set; }

        public override uint Length
        {
            // Fixed-size entries let Length come from GenreCount alone; three genres give 4 + 3 *
            // 12 = 40.
            get { return 4 + ((uint)GenreCount * 12); }
            protected set { base.Length = value; }
        }

        private List<GenreCountDataOld> data = new List<GenreCountDataOld>();

        public void add(long genreId, int count)
        {
            add(new GenreCountDataOld() { GenreId = genreId, Count = count });
        }
        public void add(GenreCountDataOld info)
        {
            data.Add(info);
            GenreCount++;
        }

        public GenreCountResponseOld()
        {
            Type = (short)Enums.Commands.CATALOGUE_GENRES;
        }
        public GenreCountResponseOld(BinaryReader reader)
            : base()
        {
            GenreCount = reader.ReadInt32();
            for (int i = 0; i < GenreCount; i++)
            {
                long id = reader.ReadInt64();
                int count = reader.ReadInt32();
                // This appends directly rather than through add, since GenreCount already holds
                // the count read from the stream.
                data.Add(new GenreCountDataOld { GenreId = id, Count = count });
            }
        }

        public override void ToStream(BinaryWriter writer)
        {
            base.ToStream(writer);
            // This writes the list's own size, which equals GenreCount after add calls or the
            // reading constructor.
            writer.Write(data.Count);
            foreach (GenreCountDataOld info in data)
            {
                writer.Write(info.GenreId);
                writer.Write(info.Count);
            }
            writer.Flush();
        }
    }
}
