/*
 * Lists the archive issues of one title, together with the title's id and name, the currency and a
 * total count. The list is filled through add and addRange, or by the reader constructor. ToStream
 * writes the header fields, an issue count, then each issue's version and four strings, in the
 * order the reader constructor expects. Length adds up the same pieces.
 */
namespace Ralmetra.Core.Comm.Packets.Responses.Catalogue {
    using System.Collections.Generic;
    using System.IO;

    [System.Obsolete("Replaced by Catalogue.New.ArchiveIssuesNewResponse")]
    public class ArchiveIssuesResponse : AbstractCatalogueResponse {
        /// <summary>
        /// Items returns a copy, so callers can change this list only through add and addRange.
        /// </summary>
        private List<OldIssueDescription> issues = new List<OldIssueDescription>();

        public OldIssueDescription[] Items {
            get {
                return issues.ToArray();
            }
        }

        public int ItemCount {
            get {
                return issues.Count;
            }
        }

        /// <summary>
        /// Kept separate from ItemCount, which always comes from the list itself; this value is
        /// sent exactly as set.
        /// </summary>
        public int TotalItemCount {
            get;
            set;
        }

        public long SynId {
            get;
            set;
        }

        public string SynName {
            get;
            set;
        }

        public string Currency {
            get;
            set;
        }

        public override uint Length {
            get {
                // The 16 fixed bytes are TotalItemCount (4), SynId (8) and the issue count (4).
                // Each issue adds 8 bytes for its version plus its four encoded strings.
                return (uint)(16 + getStringLength(SynName) + getStringLength(Currency) + getDescriptionsLen());
            }
            protected set { }
        }

        public void add(OldIssueDescription desc) {
            issues.Add(desc);
        }

        public void addRange(List<OldIssueDescription> list) {
            issues.AddRange(list);
        }

        public ArchiveIssuesResponse() {
            Type = (short)Enums.Commands.CATALOGUE_ARCHIVE_ISSUES;
        }

        /// <summary>
        /// The read order here must match the write order in ToStream field for field.
        /// </summary>
        public ArchiveIssuesResponse(BinaryReader reader) {
            TotalItemCount = reader.ReadInt32();
            SynId = reader.ReadInt64();
            SynName = ReadString(reader);
            Currency = ReadString(reader);
            int numIssues = reader.ReadInt32();
            for (int i = 0; i < numIssues; i++) {
                OldIssueDescription desc = new OldIssueDescription();
                desc.Version = reader.ReadInt64();
                desc.CoverUrl = ReadString(reader);
                desc.Description = ReadString(reader);
                desc.IssueName = ReadString(reader);
                desc.Price = ReadString(reader);
                issues.Add(desc);
            }
        }

        public override void ToStream(BinaryWriter writer) {
            base.ToStream(writer);
            writer.Write(TotalItemCount);
            writer.Write(SynId);
            writeString(writer, SynName);
            writeString(writer, Currency);
            // The count written is taken from the list, not from TotalItemCount.
            int numIssues = ItemCount;
            writer.Write(numIssues);
            foreach (var desc in issues) {
                writer.Write(desc.Version);
                writeString(writer, desc.CoverUrl);
                writeString(writer, desc.Description);
                writeString(writer, desc.IssueName);
                writeString(writer, desc.Price);
            }
            writer.Flush();
        }

        private int getDescriptionsLen() {
            int length = 0;
            foreach (var desc in issues) {
                length += 8;
                length += this.getStringLength(desc.CoverUrl);
                length += this.getStringLength(desc.Description);
                length += this.getStringLength(desc.IssueName);
                length += this.getStringLength(desc.Price);
            }
            return length;
        }
    }
}
