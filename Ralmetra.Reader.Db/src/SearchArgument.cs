/*
 * Describes one search query as a mutable set of filters, paging and ordering values that the
 * search engine reads. A new instance starts wide open: the wildcard pattern, no row limit, full
 * detail, ebooks, papers and samples allowed, and EPUB, PDF, audio and MOBI content permitted. The
 * copy constructor clones a query so a caller can change paging or filters on the copy without
 * touching the original.
 */
namespace Ralmetra.Reader.Db
{
    using System;
    using System.Collections.Generic;

    using Ralmetra.Reader.Db.Documents;

    public class SearchArgument
    {
        /// <summary>
        /// This pattern means match everything; it is the default so that an unconfigured argument
        /// filters nothing by text.
        /// </summary>
        internal const String STRING_WILDCARD = "*";

        /// <summary>Inicjuje obiekt.</summary>
        public SearchArgument()
        {
            this.Limit              = -1;
            this.Pattern            = STRING_WILDCARD;
            this.DetailsLevel       = Retrieval.ALL;
            // The chained assignment sets AllowEbooks, AllowPapers and the local _ to true, and
            // IncludeSamples then takes that same true value.
            Boolean _;
            this.AllowEbooks = this.AllowPapers = _ = true;
            this.IncludeSamples     = _;
            // The flags are OR-ed together, so the default AllowedContent holds all four content
            // kinds at once.
            this.AllowedContent     = ContentType.EPUB | ContentType.PDF | ContentType.AUDIO | ContentType.MOBI;
        }

        /// <summary>Inicjuje obiekt.</summary>
        public SearchArgument( SearchArgument arg )
        {
            // Copying from null is rejected up front with ArgumentNullException rather than
            // failing on the first field read.
            if ( arg == null )
            {
                throw new ArgumentNullException( "arg" );
            }

            // Copies paging, order, pattern and the filters assigned below one by one. Any
            // property not assigned here, such as DocumentId or OnlyDownloaded, keeps its default
            // value in the copy.
            this.Limit                      = arg.Limit;
            this.Match                      = arg.Match;
            this.Offset                     = arg.Offset;
            this.Order                      = arg.Order;
            this.Pattern                    = arg.Pattern;
            this.MinAccessCount             = arg.MinAccessCount;
            this.MinUserRating              = arg.MinUserRating;
            this.DetailsLevel               = arg.DetailsLevel;
            this.IncludeSamples             = arg.IncludeSamples;
            this.OmitManuals                = arg.OmitManuals;
            this.AllowEbooks                = arg.AllowEbooks;
            this.AllowedContent             = arg.AllowedContent;
            this.AllowPapers                = arg.AllowPapers;
            this.OmitImportedItems          = arg.OmitImportedItems;
            this.OnlyImportedItems          = arg.OnlyImportedItems;
            this.OmitUnlimited              = arg.OmitUnlimited;
            this.OnlyUnlimited              = arg.OnlyUnlimited;
            this.OnlyWithAudioSynchronized  = arg.OnlyWithAudioSynchronized;
        }

        public String Pattern
        {
            get;
            set;
        }

        public SearchMatch Match
        {
            get;
            set;
        }

        public ItemSortOrder Order
        {
            get;
            set;
        }

        /// <summary>Pozycja początkowa od której będą wyszukiwane dokumenty (zamiana na SQL: "... OFFSET x"). Domyślnie =0.</summary>
        public Int32 Offset
        {
            get;
            set;
        }

        /// <summary>Maksymalna liczba elementów zwracana w wyniku (zapytanie SQL 'SELECT ... LIMIT x'). Jeżeli mniejsze od zera, to NIE jest generowana funkcja LIMIT. Domyślnie <c>Limit = -1</c></summary>
        public Int32 Limit
        {
            get;
            set;
        }

        /// <summary>Jeżeli ustawione, to filtrowane są dokumenty o liczbie odczytów &gt;= tej wartości. Domyślnie ustawiony na null.</summary>
        public Int32? MinAccessCount
        {
            get;
            set;
        }

        public Boolean OnlyDownloaded { get; set; }

        public Boolean OnlyNeverAccessed { get; set; }
        

        public Boolean OmitImportedItems { get; set; }
        public Boolean OnlyImportedItems { get; set; }


        public Boolean OmitUnlimited { get; set; }

        public Boolean OnlyUnlimited { get; set; }


        public Boolean OnlyWithAudioSynchronized { get; set; }

        public Int32? MinUserRating { get; set; }

        /// <summary>Będzie dodany select pobierający pozycje pasujące do tego Id</summary>
        public Int64? DocumentId
        {
            get;
            set;
        }

        public Boolean IncludeCatalogueItems { get; set; }

        /// <summary>Łączone OR z ostatnim odczytem</summary>
        public DateTime? OnlyAccessedAfter { get; set; }

        public Boolean OnlyNotSynchronized { get; set; }

        public DateTime? TrashSyncTimestamp { get; set; }
        public Boolean OnlyWithTrashStateChanges { get; set; }

        

        public Retrieval DetailsLevel { get; set; }
        public ContentType AllowedContent { get; set; }
        public Boolean AllowEbooks { get; set; }
        public Boolean AllowPapers { get; set; }
        public Boolean OnlyTrashedItems { get; set; }
        public Boolean? OnlyRatedAfterLastSync { get; set; }
        public Boolean IncludeSamples { get; set; }
        public Boolean OmitPlatformExtension { get; set; }
        public Boolean OmitManuals { get; set; }
        public Boolean IncludeTrashedItems { get; set; }
        /// <summary>
        /// Neither constructor sets this list, so it stays null until internal code assigns it.
        /// </summary>
        internal List<VersionIdentyficator> IncludeList { get; set; }

    }

    /// <summary>
    /// Pairs a document id with one of its version numbers as two plain internal fields, and serves
    /// as the element type of IncludeList.
    /// </summary>
    internal class VersionIdentyficator
    {
        internal Int64 DocId;
        internal Int64 Version;
    }

}
