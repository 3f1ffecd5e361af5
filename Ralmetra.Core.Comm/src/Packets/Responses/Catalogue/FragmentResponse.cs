/*
 * Tells whether a fragment of an item is available and, if so, gives its id and version. The
 * availability flag is written first and decides whether the two longs follow, both in ToStream
 * and in the reader constructor.
 */
using System;
using System.IO;

namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue
{
    /// <summary>
    ///     Use <see cref="New.DetailedItemNewResponse"/> instead
    /// </summary>
    [Obsolete("Replaced by Catalogue.New.DetailedItemNewResponse")]
    public class FragmentResponse : AbstractCatalogueResponse
    {
        public bool FragmentAvailable { get; set; }

        public long FragmentId { get; set; }

        public long FragmentVersion { get; set; }

        public override uint Length
        {
            get
            {
                // Counts only the body: the 1-byte flag, plus 8 + 8 bytes for id and version when
                // the fragment is available, which gives 17.
                if (!FragmentAvailable)
                {
                    return 1;
                }
                return 17;
            }

            protected set
            {
                base.Length = value;
            }
        }

        public FragmentResponse()
        {
            Type = 0x80e;
        }

        /// <summary>
        /// Id and version stay 0 when the flag is false, since nothing more is read.
        /// </summary>
        public FragmentResponse(BinaryReader reader)
        {
            FragmentAvailable = reader.ReadBoolean();

            if (FragmentAvailable)
            {
                FragmentId = reader.ReadInt64();
                FragmentVersion = reader.ReadInt64();
            }
        }

        public override void ToStream(BinaryWriter writer)
        {
            //write header
            base.ToStream(writer);
            writer.Write(FragmentAvailable);
            if (FragmentAvailable)
            {
                writer.Write(FragmentId);
                writer.Write(FragmentVersion);
            }
            writer.Flush();
        }
    }
}
