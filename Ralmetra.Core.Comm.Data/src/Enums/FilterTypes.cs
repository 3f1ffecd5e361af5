namespace Ralmetra.Core.Comm.Data.Enums
{
    /// <summary>Filter types every filter class knows (a short on the wire).</summary>
    public enum FilterTypes : short
    {
        INCLUDE_TRASH_DATA = 1,
        GREATER = 2,
        LESS = 3,
        CONTAINS = 4,
        STARTS_WITH = 5,
        ADDED = 6,
        SIZE = 7,
        COMBINED = 8,
        DATE_PERIOD = 9,
        /// <summary>The document's id (a long): the app's single-item list asks with it first.</summary>
        ID = 10,
        /// <summary>A long equal to the item's; the single-item list sends the version with it.</summary>
        EQUAL = 11,
        INT = 12,
        CONTAINS_ICASE = 13,
        DOCUMENT_CONTENT_TYPE = 14,
        BOOL = 15,
        SOURCE_PLUGIN = 16,
        /// <summary>Argument kept as raw bytes; the options filter carries its map this way.</summary>
        RAW = 17,

        OPTIONS = RAW,
    }
}
