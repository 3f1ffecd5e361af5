using System;
using System.Runtime.Serialization;
using Ralmetra.Core.Api3.Common;

namespace Ralmetra.Core.Api3.Search
{
    /// <summary>
    /// Represents an author in the search results
    /// </summary>
    [DataContract]
    public class AuthorItem : BaseSearchResultItem
    {
        /// <param name="id">author's ID</param>
        /// <param name="catalogueUrl">URL to the authors'/narrators' list that contains this item</param>
        public AuthorItem(long id, string catalogueUrl) : base(id, catalogueUrl)
        {
        }

        /// <summary>
        /// Number of books by this author
        /// </summary>
        [DataMember(Name="c")]
        public int BookCount { get; set; }

        /// <summary>
        /// Author's full names
        /// </summary>
        [DataMember(Name="a")]
        public String Author { get; set; }

        /// <summary>
        /// Pads the ID to at least six digits, so 42 prints as [000042]; longer IDs print in full
        /// and a null Author leaves only the bracketed ID.
        /// </summary>
        public override string ToString()
        {
            return $"[{Id:D6}] {Author}";
        }

        /// <summary>
        /// Fixed per subclass and not a data member, so the type comes from the class itself, not
        /// from serialized data.
        /// </summary>
        public override ItemType ItemType => ItemType.Author;
    }
}
