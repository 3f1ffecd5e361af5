using System;
using System.Runtime.Serialization;
using Ralmetra.Core.Api3.Common;

namespace Ralmetra.Core.Api3.Search
{
    /// <summary>
    /// Represents a publisher in the search results
    /// </summary>
    [DataContract]
    public class PublisherItem : BaseSearchResultItem
    {
        /// <param name="id">publisher's ID</param>
        /// <param name="catalogueUrl">URL to the publishers' list that contains this item</param>
        public PublisherItem(long id, string catalogueUrl) : base(id, catalogueUrl)
        {
        }

        /// <summary>
        /// Number of books by this publisher
        /// </summary>
        [DataMember(Name="c")]
        public int BookCount { get; set; }

        /// <summary>
        /// Publisher name
        /// </summary>
        [DataMember(Name="p")]
        public String Publisher { get; set; }

        /// <summary>
        /// Fixed per subclass; the publisher name uses the "p" key, which is also used by the cycle
        /// item, so only the class type separates them.
        /// </summary>
        public override ItemType ItemType => ItemType.Publisher;

        /// <summary>
        /// ID padded to six digits, so 305 prints as [000305], followed by the publisher name.
        /// </summary>
        public override string ToString()
        {
            return $"[{Id:D6}] {Publisher}";
        }
    }
}
