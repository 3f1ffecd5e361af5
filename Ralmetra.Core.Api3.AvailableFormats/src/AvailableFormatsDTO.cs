/*
 * Describes one book's format in each of three sale channels (Retail, Unlimited,
 * LibraryUnlimited), alongside id arrays per channel. Code can build it through the public
 * constructor, which checks the id, or Json.NET can build it through the private constructor and
 * fill the properties by their setters.
 */
using System;

using Newtonsoft.Json;

namespace Ralmetra.Core.Api3.AvailableFormats
{
    public sealed class AvailableFormatsDTO
    {
        /// <summary>
        /// These start as empty arrays rather than null, so they can be enumerated without null
        /// checks.
        /// </summary>
        public long[] RetailIds { get; set; } = Array.Empty<long>();
        public long[] UnlimitedIds { get; set; } = Array.Empty<long>();
        public long[] LibraryUnlimitedIds { get; set; } = Array.Empty<long>();

        /// <summary>
        /// The JSON path skips the id check and leaves Id and every format at their defaults until
        /// the setters run.
        /// </summary>
        [JsonConstructor]
        private AvailableFormatsDTO()
        { }

        public AvailableFormatsDTO(long id, AvailableFormat inRetail = AvailableFormat.None, AvailableFormat inUnlimited = AvailableFormat.None, AvailableFormat inLibraryUnlimited = AvailableFormat.None)
        {
            // Zero is accepted; only a negative id throws.
            if (id < 0)
                throw new ArgumentOutOfRangeException(nameof(id), id, "Invalid id value");

            Id = id;
            Retail = inRetail;
            Unlimited = inUnlimited;
            LibraryUnlimited = inLibraryUnlimited;
        }

        public long Id { get; set; }
        public AvailableFormat Retail { get; set; }
        public AvailableFormat Unlimited { get; set; }
        public AvailableFormat LibraryUnlimited { get; set; }
    }
}
