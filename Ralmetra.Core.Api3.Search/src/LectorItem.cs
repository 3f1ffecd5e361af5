using System;
using System.Runtime.Serialization;
using Ralmetra.Core.Api3.Common;

namespace Ralmetra.Core.Api3.Search
{
    /// <summary>
    /// Represents a lector in the search results
    /// </summary>
    [DataContract]
    public class LectorItem : BaseSearchResultItem
    {
        /// <param name="id">lector's ID</param>
        /// <param name="catalogueUrl">URL to the lectors' list that contains this item</param>
        public LectorItem(long id, string catalogueUrl) : base(id, catalogueUrl)
        {
        }

        /// <summary>
        /// Number of audiobooks read by this lector
        /// </summary>
        [DataMember(Name="c")]
        public int BookCount { get; set; }

        /// <summary>
        /// Lector's full names
        /// </summary>
        [DataMember(Name="l")]
        public String Lector { get; set; }

        /// <summary>
        /// Pads the ID to six digits, so 1234 prints as [001234]; a null Lector leaves only the ID.
        /// </summary>
        public override string ToString()
        {
            return $"[{Id:D6}] {Lector}";
        }

        /// <summary>
        /// Fixed per subclass and never serialized; the lector name travels under its own "l" key.
        /// </summary>
        public override ItemType ItemType => ItemType.Lector;
    }
}
