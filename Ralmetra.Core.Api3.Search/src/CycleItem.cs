using System;
using System.Runtime.Serialization;
using Ralmetra.Core.Api3.Common;

namespace Ralmetra.Core.Api3.Search
{
    /// <summary>
    /// Represents a cycle in the search results
    /// </summary>
    [DataContract]
    public class CycleItem : BaseSearchResultItem
    {
        /// <param name="id">cycle's ID</param>
        /// <param name="catalogueUrl">URL to the cycles' list that contains this item</param>
        public CycleItem(long id, string catalogueUrl) : base(id, catalogueUrl)
        {
        }

        /// <summary>
        /// Number of books in this cycle
        /// </summary>
        [DataMember(Name="c")]
        public int BookCount { get; set; }

        /// <summary>
        /// Cycle names
        /// </summary>
        [DataMember(Name="p")]
        public String Cycle { get; set; }

        /// <summary>
        /// Fixed per subclass, like the other item types; the cycle name shares the "p" key with
        /// the publisher item, so the class must tell them apart.
        /// </summary>
        public override ItemType ItemType => ItemType.Cycle;

        /// <summary>
        /// Same format as the other items: ID padded to six digits, so 7 prints as [000007],
        /// followed by the cycle name.
        /// </summary>
        public override string ToString()
        {
            return $"[{Id:D6}] {Cycle}";
        }
    }
}
