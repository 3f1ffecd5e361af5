using System;
using System.Runtime.Serialization;
using Ralmetra.Core.Api3.Common;

namespace Ralmetra.Core.Api3.Search
{
    /// <summary>
    /// The collections start as shared empty arrays, so a result with no matches for a type returns
    /// an empty array, never null.
    /// </summary>
    [DataContract]
    public sealed class SearchResult
    {
        /// <summary>
        /// Execution status 
        /// </summary>
        [DataMember(Name = "status")]
        public SearchStatus Status { get; set; }

        /// <summary>
        /// One shared zero-length instance; callers must not assume each result owns its own array.
        /// </summary>
        private static readonly BookItem[] EmptyBooks = Array.Empty<BookItem>();
        [DataMember]
        private BookItem[] books = EmptyBooks;
        public BookItem[] Books
        {
            get => books;
            // Null is rejected, which keeps the never-null rule for every collection set through
            // its property.
            set => books = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>
        /// Total number of matches
        /// </summary>
        [DataMember(Name = "totalB")]
        public int? TotalBooksCount { get; set; }

        private static readonly AuthorItem[] EmptyAuthors = Array.Empty<AuthorItem>();
        [DataMember]
        private AuthorItem[] authors = EmptyAuthors;
        public AuthorItem[] Authors
        {
            get => authors;
            set => authors = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>
        /// Total number of matches
        /// </summary>
        [DataMember(Name = "totalA")]
        public int? TotalAuthorsCount { get; set; }

        private static readonly LectorItem[] EmptyLectors = Array.Empty<LectorItem>();
        [DataMember]
        private LectorItem[] lectors = EmptyLectors;
        public LectorItem[] Lectors
        {
            get => lectors;
            set => lectors = value ?? throw new ArgumentNullException(nameof(value));
        }
        /// <summary>
        /// Total number of matches
        /// </summary>
        [DataMember(Name = "totalL")]
        public int? TotalLectorsCount { get; set; }

        /// <summary>
        /// Built with new, so it is its own zero-length instance, distinct from Array.Empty, though
        /// it still behaves as an empty list.
        /// </summary>
        private static readonly PublisherItem[] EmptyPublishers = new PublisherItem[0];
        [DataMember]
        private PublisherItem[] publishers = EmptyPublishers;
        public PublisherItem[] Publishers
        {
            get => publishers;
            set => publishers = value ?? throw new ArgumentNullException(nameof(value));
        }
        /// <summary>
        /// Total number of matches
        /// </summary>
        [DataMember(Name = "totalP")]
        public int? TotalPublishersCount { get; set; }

        private static readonly CycleItem[] EmptyCycles = Array.Empty<CycleItem>();
        [DataMember]
        private CycleItem[] cycles = EmptyCycles;
        public CycleItem[] Cycles
        {
            get => cycles;
            set => cycles = value ?? throw new ArgumentNullException(nameof(value));
        }
        /// <summary>
        /// Total number of matches
        /// </summary>
        [DataMember(Name = "totalC")]
        public int? TotalCyclesCount { get; set; }

        /// <summary>
        /// Link to the catalogue page representing the search, can be displayed i.e. on a web site.
        /// </summary>
        [DataMember(Name="surl")]
        public String SearchUrl { get; set; }

        /// <summary>
        /// Filled only when paper books were requested; otherwise it stays empty.
        /// </summary>
        private static readonly BookItem[] EmptyPaperBooks = new BookItem[0];
        [DataMember]
        private BookItem[] paperBooks = EmptyPaperBooks;
        /// <summary>
        /// Returned when paper books are searched for
        /// </summary>
        public BookItem[] PaperBooks
        {
            get => paperBooks;
            set => paperBooks = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>
        /// Returned when paper books are searched for
        /// </summary>
        [DataMember(Name = "totalPB")]
        public int? TotalPaperBooksCount { get; set; }

        /// <summary>
        /// Human-readable message that may need to be displayed to the user (usually when error occurs)
        /// </summary>
        [DataMember(Name = "message")]
        public String Message { get; set; }
    }
}
