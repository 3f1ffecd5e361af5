using System;

namespace Ralmetra.Reader.Db
{
    /// <summary>
    /// Represents how much information should the database provide about requested objects.
    /// </summary>
    [Flags]
    public enum Retrieval : long
    {
        /// <summary>
        /// The none.
        /// </summary>
        NONE = 0,

        /// <summary>
        /// The document identifier.
        /// </summary>
        ID = 1 << 0,

        /// <summary>
        /// The size.
        /// </summary>
        SIZE = 1 << 1,

        /// <summary>
        /// The document ID.
        /// </summary>
        DOCUMENT_ID = 1 << 2,

        /// <summary>
        /// The version.
        /// </summary>
        VERSION = 1 << 3,

        /// <summary>
        /// The download date.
        /// </summary>
        DOWNLOAD_DATE = 1 << 4,

        /// <summary>
        /// The publish date.
        /// </summary>
        PUBLISH_DATE = 1 << 5,

        /// <summary>
        /// The file name.
        /// </summary>
        FILE_NAME = 1 << 6,

        /// <summary>
        /// The last position.
        /// </summary>
        LAST_POSITION = 1 << 7,

        /// <summary>
        /// The last access.
        /// </summary>
        LAST_ACCESS = 1 << 8,

        /// <summary>
        /// The access count.
        /// </summary>
        ACCESS_COUNT = 1 << 9,

        /// <summary>
        /// The user rating.
        /// </summary>
        USER_RATING = 1 << 10,

        /// <summary>
        /// The description.
        /// </summary>
        DESCRIPTION = 1 << 11,

        /// <summary>
        /// The name of paper issue in case of having this retrieval.
        /// </summary>
        ISSUE_NAME = 1 << 12,

        /// <summary>
        /// The document should be retrieved when it is trashed.
        /// </summary>
        IS_TRASHED = 1 << 13,

        /// <summary>
        /// The progress in percents, total time per document.
        /// </summary>
        PROGRESS = 1 << 14,

        /// <summary>
        /// The time spent reading, total time per document.
        /// </summary>
        TIME_SPENT = 1 << 15,

        /// <summary>
        /// The number of times, total time per document.
        /// </summary>
        TOTAL_TIME_SPENT = 1 << 16,

        /// <summary>
        /// The number of accesses, total time per document.
        /// </summary>
        TOTAL_ACCESS_COUNT = 1 << 17,

        /// <summary>
        /// The starting date, from user manual stats only.
        /// </summary>
        START_DATE = 1 << 18,

        /// <summary>
        /// The end date, from user manual stats only.
        /// </summary>
        END_DATE = 1 << 19,

        /// <summary>
        /// The rating edited.
        /// </summary>
        RATING_EDITED = 1 << 20,

        /// <summary>
        /// The author.
        /// </summary>
        AUTHOR = 1 << 21,

        /// <summary>
        /// The title.
        /// </summary>
        TITLE = 1 << 22,

        /// <summary>
        /// The identifier category.
        /// </summary>
        ID_CATEGORY = 1 << 23,

        /// <summary>
        /// The index.
        /// </summary>
        INDEX = 1 << 24,

        /// <summary>
        /// The is sample.
        /// </summary>
        IS_SAMPLE = 1 << 25,

        /// <summary>
        /// The content type.
        /// </summary>
        CONTENT_TYPE = 1 << 26,

        /// <summary>
        /// The available version.
        /// </summary>
        AVAILABLE_VERSION = 1 << 27,

        /// <summary>
        /// The content type of currently selected content type
        /// </summary>
        SELECTED_CONTENT_TYPE = 1 << 28,

        /// <summary>
        /// Retrieves the IsHybrid field
        /// </summary>
        IS_HYBRID = 1 << 29,

        /// <summary>
        /// From bit 31 on, the 1L literal is required. 1 &lt;&lt; 31 is an int and would
        /// sign-extend to a negative long, setting every high bit.
        /// </summary>
        IS_UNLIMITED = 1 << 30,

        RALMETRA_PAGES = 1L << 31,

        /// <summary>
        /// Bits 43 to 50 are unused.
        /// </summary>
        REGION_DATA = 1L << 32,

        LAST_SYNC_DATES = 1L << 33,

        PRESENTATION_MODE = 1L << 34,

        AUDIO_DATA = 1L << 35,

        IS_REVOKED = 1L << 36,

        SYNC_AUDIO_DATA = 1L << 37,

        LAST_POSITION_MODIFIED = 1L << 38,

        FIRST_DOWNLOAD_DATE = 1L << 39,

        /// <summary>
        /// Ebook with linked audio
        /// </summary>
        LINKED_AUDIO = 1L << 40,

        LAST_LOCAL_POSITION = 1L << 41,

        TRASH_TS = 1L << 42,

        /// <summary>
        /// Bits stop at 53, well below the range that ALL_VERSION covers.
        /// </summary>
        COVER_URL = 1L << 51,

        RATING_DIALOG_SHOWN = 1L << 52,

        /// <summary>
        /// Every flag must stay within bits 0 to 62, so that ALL_VERSION, built from long.MaxValue,
        /// includes it automatically.
        /// </summary>
        LAST_MODIFICATION_DATE = 1L << 53,

        /// <summary>
        /// |01| Summary: identifier and size only.
        /// </summary>
        MINIMUM = ID | SIZE,

        /// <summary>
        /// |02| Summary: This one retrieve almost everything user can use apart from substatistics.
        /// </summary>
        DEFAULT = ID | SIZE | DOCUMENT_ID | VERSION | DOWNLOAD_DATE | PUBLISH_DATE | FILE_NAME | LAST_POSITION |
                  LAST_ACCESS | ACCESS_COUNT | USER_RATING | DESCRIPTION | ISSUE_NAME | IS_TRASHED | PROGRESS |
                  TOTAL_ACCESS_COUNT | START_DATE | END_DATE | IS_SAMPLE | AVAILABLE_VERSION | SELECTED_CONTENT_TYPE |
                  IS_HYBRID | IS_UNLIMITED | PRESENTATION_MODE | AUDIO_DATA | IS_REVOKED | SYNC_AUDIO_DATA |
                  LAST_POSITION_MODIFIED | FIRST_DOWNLOAD_DATE | LINKED_AUDIO | LAST_LOCAL_POSITION |
                  COVER_URL | RATING_DIALOG_SHOWN | LAST_MODIFICATION_DATE,

        /// <summary>
        /// |03| Summary: displays documents on grid view. Just what is needed.
        /// </summary>
        FOR_GRID_VIEW = ID | DOCUMENT_ID | PUBLISH_DATE | FILE_NAME | DESCRIPTION | TOTAL_ACCESS_COUNT |
                        AUTHOR | TITLE | ID_CATEGORY | IS_SAMPLE | AVAILABLE_VERSION,

        /// <summary>
        /// |04| Summary: displays documents on list view.
        /// </summary>
        FOR_LIST_VIEW = ID | DOCUMENT_ID | PUBLISH_DATE | LAST_ACCESS | USER_RATING | PROGRESS | TOTAL_ACCESS_COUNT |
                        AUTHOR | TITLE | ID_CATEGORY | IS_SAMPLE | AVAILABLE_VERSION,

        /// <summary>
        /// |05| Summary: first retrival possibility. Get all substats data along with user data.
        /// </summary>
        ALL_VERSION = long.MaxValue & ~(AUTHOR | TITLE | ID_CATEGORY),

        /// <summary>
        /// |06| Summary: giving all possibilities...
        /// </summary>
        ALL = ALL_VERSION | AUTHOR | TITLE | ID_CATEGORY
    }
}
