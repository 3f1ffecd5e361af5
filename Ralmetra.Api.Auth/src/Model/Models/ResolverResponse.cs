/*
 * Holds a resolver result of endpoint addresses for data-contract serialization. The sync and
 * catalogue hosts fall back to BaseAddress when they are unset.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ralmetra.Api.Auth.Model.Models
{
    [DataContract]
    public class ResolverResponse
    {
        [DataMember]
        public string BaseAddress { get; set; }

        [DataMember]
        public string CountryIsoCode { get; set; }

        /// <summary>
        /// The raw field is what gets serialized, so a null here is written as null rather than as
        /// BaseAddress.
        /// </summary>
        [DataMember]
        private string syncHost;
        [IgnoreDataMember]
        public string SyncHost
        {
            get { return syncHost ?? BaseAddress; }
            set { syncHost = value; }
        }

        [DataMember]
        private string mobileCatalogueHost;
        [IgnoreDataMember]
        public string MobileCatalogueHost
        {
            get { return mobileCatalogueHost ?? BaseAddress; }
            set { mobileCatalogueHost = value; }
        }

        /// <summary>
        /// These two are not serialized, so they keep their default values after deserialization.
        /// </summary>
        [IgnoreDataMember]
        public TimeSpan TimeToLive { get; set; }

        [IgnoreDataMember]
        internal bool AllowPublicCache { get; set; }

        [DataMember]
        public Dictionary<string, string> ServiceUrls { get; set; } = new Dictionary<string, string>();
    }
}
