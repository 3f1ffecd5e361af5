/*
 * Abstract data contract base for search results. The constructor rejects an id below 1 and a
 * null, empty or white-space URL. Because the setters are private, these checked values are the
 * only way Id and CatalogueUrl get set.
 */
using System;
using System.Runtime.Serialization;

namespace Ralmetra.Core.Api3.Common
{
    [DataContract]
    public abstract class BaseSearchResultItem
    {
        protected BaseSearchResultItem(long id, string catalogueUrl)
        {
            if (id < 1)
                throw new ArgumentOutOfRangeException("id", id, "must be positive");
            if (string.IsNullOrWhiteSpace(catalogueUrl))
                throw new ArgumentOutOfRangeException("catalogueUrl", catalogueUrl, "must not be null, empty or white space");
            
            Id = id;
            CatalogueUrl = catalogueUrl;
        }

        /// <summary>
        /// Not marked as a data member, so it is not serialized; BookItem, for example, returns
        /// Book.
        /// </summary>
        public abstract ItemType ItemType { get; }

        [DataMember(Name = "id")]
        public long Id { get; private set; }

        [DataMember(Name = "url")]
        public string CatalogueUrl { get; private set; }
    }
}
