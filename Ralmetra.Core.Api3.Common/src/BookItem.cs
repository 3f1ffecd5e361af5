/*
 * Book search result holding display text, cover data, author and lector keys and format flags,
 * each serialized under a short name. Its id and URL pass through the base constructor's checks.
 */
using System.Runtime.Serialization;

namespace Ralmetra.Core.Api3.Common
{
    [DataContract]
    public class BookItem : BaseSearchResultItem
    {
        public BookItem(long id, string catalogueUrl) : base(id, catalogueUrl)
        { }
        
        [DataMember(Name = "t")]
        public string Title { get; set; }

        [DataMember(Name = "a")]
        public string Author { get; set; }

        [DataMember(Name="l")]
        public string Lector { get; set; }

        [DataMember(Name = "curl")]
        public string CoverUrl { get; set; }

        [DataMember(Name = "as")]
        public AuthorKey[] Authors { get; set; }

        [DataMember(Name = "ls")]
        public LectorKey[] Lectors { get; set; }

        [DataMember(Name = "ch")]
        public string CoverHash { get; set; }

        /// <summary>
        /// The three format flags are independent, so one book may be marked as several formats at
        /// once.
        /// </summary>
        [DataMember(Name = "eb")]
        public bool IsEbook { get; set; }

        [DataMember(Name = "ab")]
        public bool IsAudiobook { get; set; }

        [DataMember(Name = "pap")]
        public bool IsPaper { get; set; }

        public override ItemType ItemType => ItemType.Book;

        public override string ToString()
        {
            // Pads the id to nine digits; id 42 titled Dune gives [000000042] 'Dune'.
            return string.Format("[{0:D9}] '{1}'", Id, Title);
        }
    }
}
