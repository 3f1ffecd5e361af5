/*
 * Settable record of a text fragment in a version, located by TextStart and TextLength, with Name,
 * Content, a Guid RemoteId, edit and sync times, a creation date, and bookmark and removed flags.
 */
using System;

namespace Ralmetra.Mobile.LegacyDB.Models
{
    public class TextFragmentDto
    {
        public long VersionId { get; set; }
        public string Name { get; set; }
        public Guid RemoteId { get; set; }
        public long EditTime { get; set; }
        public long? LastSyncTime { get; set; }
        public long TextStart { get; set; }
        public long TextLength { get; set; }
        public string Content { get; set; }
        public bool IsBookmark { get; set; }
        public bool IsRemoved { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
