namespace Ralmetra.Core.Comm.Data.Enums
{
    /// <summary>Filter types every filter class knows (a short on the wire).</summary>
    public enum FilterTypes : short
    {
        EQUAL = 1,
        GREATER = 2,
        LESS = 3,
        CONTAINS = 4,
        STARTS_WITH = 5,
        ADDED = 6,
        SIZE = 7,
        COMBINED = 8,
        DATE_PERIOD = 9,
        SOURCE_PLUGIN = 10,
        INT = 11,
        INCLUDE_TRASH_DATA = 12,
        CONTAINS_ICASE = 13,
        DOCUMENT_CONTENT_TYPE = 14,
        BOOL = 15,
        ID = 16,
        /// <summary>Argument kept as raw bytes; the options filter carries its map this way.</summary>
        RAW = 17,

        OPTIONS = RAW,
    }
}
