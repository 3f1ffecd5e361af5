/*
 * Holds application-level settings and timestamps that are serialized with Json.NET. The country
 * is persisted only as its ISO code string and exposed through a computed Option property that is
 * not serialized.
 */
using System;
using Ralmetra.Core.Comm.Data;
using Ralmetra.Kindle.Common.Data;
using Newtonsoft.Json;
using Optional;
using Optional.Unsafe;

namespace Ralmetra.Kindle.Common.Db
{
    public sealed class Application : IApplication
    {
        /// <summary>
        /// Static and excluded from JSON, so it is shared by all instances and never persisted.
        /// </summary>
        [JsonIgnore]
        public static Country DefaultCountry { get; set; }

        public DateTime? LastRunDate { get; set; }

        public DateTime? LastSyncDate { get; set; }

        public string ClientId { get; set; }

        public bool IsAutoStart { get; set; }

        public bool IsAutoSync { get; set; }

        public bool IsAutoUpdate { get; set; }

        public bool IsLoadAllBooks { get; set; }

        public bool IsFirstLaunch { get; set; }

        public string BaseAddress { get; set; }

        public string ServerAddress { get; set; }

        public string CountryIsoCode { get; set; }

        [JsonIgnore]
        public Option<Country> Country
        {
            // Parses the stored code on every read. Assigning None stores a null code.
            get { return CountryConvert.FromIsoCode(CountryIsoCode); }
            set { CountryIsoCode = value.Map(x => x.ToIsoCode()).ValueOrDefault(); }
        }
    }
}
