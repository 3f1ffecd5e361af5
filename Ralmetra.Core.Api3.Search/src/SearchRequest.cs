using System;
using System.Runtime.Serialization;
using Ralmetra.Core.Api3.Common;

namespace Ralmetra.Core.Api3.Search
{
    /// <summary>
    /// The backing fields are the data members, so deserialization writes them directly and skips
    /// the range checks in the property setters.
    /// </summary>
    [DataContract]
    public sealed class SearchRequest
    {
        /// <summary>
        /// Number of results fetched for every result type
        /// </summary>
        /// <remarks>Positive value, maximum is 50 - default is 3</remarks>
        public int Limit
        {
            get => limit;
            set
            {
                // The accepted range is 1 to 50; values outside it throw, and the stored value
                // stays unchanged.
                if (value < 1) throw new ArgumentOutOfRangeException(nameof(value), value, "must be positive");
                if (value > 50) throw new ArgumentOutOfRangeException(nameof(value), value, "value too large - 50 is the allowed maximum");
                limit = value;
            }
        }
        /// <summary>
        /// Starts at 3, so a request that never sets Limit still asks for three results per type.
        /// </summary>
        [DataMember(Name = "limit")]
        private int limit = 3;

        /// <summary>
        /// Offset (for pagination)
        /// </summary>
        [DataMember(Name="offset")]
        private int offset = default(int);
        /// <summary>
        /// Offset (for pagination)
        /// </summary>
        public int Offset
        {
            get => offset;
            set
            {
                // Zero is allowed and is the first page; only negative values are rejected.
                if (value < 0) throw new ArgumentOutOfRangeException(nameof(value), value, "must not be negative");
                offset = value;
            }
        }

        /// <summary>
        /// If true - AudioBooks are allowed
        /// </summary>
        [DataMember(Name="audio")]
        public bool AllowAudio { get; set; }

        /// <summary>
        /// Set true for paper books to be searched
        /// </summary>
        [DataMember(Name = "paper")]
        public bool AllowPaper { get; set; } = false;

        /// <summary>
        /// Set true to limit the search only to unlimited books
        /// </summary>
        /// <remarks>
        /// Default vaule: false (unless isFromIos or isFromGplay is true)
        /// </remarks>
        [DataMember(Name = "unl")]
        private bool onlyUnlimited = default(bool);
        /// <summary>
        /// Set true to limit the search only to unlimited books
        /// </summary>
        /// <remarks>
        /// Default vaule: false (unless isFromIos or isFromGplay is true)
        /// </remarks>
        public bool OnlyUnlimited { get => onlyUnlimited; set => onlyUnlimited = (IsFromIos || IsFromGplay) | value; }

        /// <summary>
        /// Search phrase
        /// </summary>
        [DataMember(Name="q")]
        public String SearchPhrase { get; set; }

        /// <summary>
        /// Type of item to search for
        /// </summary>
        /// <remarks>
        /// Null means search for all of them
        /// </remarks>
        [DataMember(Name="type")]
        public ItemType? ItemType { get; set; }

        /// <summary>
        /// Only results from this collection
        /// </summary>
        [DataMember(Name="col")]
        public long? Collection { get; set; }

        /// <summary>
        /// Indicates that we're searching from a website
        /// </summary>
        /// <remarks>
        /// Default: false
        /// </remarks>
        [DataMember(Name="web")]
        public bool IsFromWeb { get; set; }

        /// <summary>
        /// Indicates that we're searching from an iOS app
        /// </summary>
        /// <remarks>
        /// Default: false
        /// </remarks>
        [DataMember(Name="ios")]
        public bool IsFromIos { get; set; }

        /// <summary>
        /// Indicates that we're searching from Google Play Book store app
        /// </summary>
        /// <remarks>
        /// Default: false
        /// </remarks>
        [DataMember(Name="gplay")]
        public bool IsFromGplay { get; set; }

        /// <summary>
        /// Default width in pixels for image links, used unless the caller sets another value.
        /// </summary>
        public const int DefaultImageWidth = 240;

        /// <summary>
        /// Indicates that web image links must have the preferred width.
        /// If 0, original image is returned - which is usually a few times bigger than image shown in app/web interface.
        /// </summary>
        /// <remarks>
        /// Default: <seealso cref="DefaultImageWidth"/>
        /// </remarks>
        [DataMember(Name="img")]
        private int preferredImageWidth = DefaultImageWidth;

        /// <summary>
        /// Indicates that web image links must have the preferred width.
        /// If 0, original image is returned - which is usually a few times bigger than image shown in app/web interface.
        /// </summary>
        /// <remarks>
        /// Default: <seealso cref="DefaultImageWidth"/>
        /// </remarks>
        public int PreferredImageWidth
        {
            get => preferredImageWidth;
            set
            {
                // Zero is valid and asks for the original image, so only negative widths are
                // rejected.
                if (value < 0) throw new ArgumentOutOfRangeException(nameof(value), value, "must not be negative");
                preferredImageWidth = value;
            }
        }

        /// <summary>
        /// Has no explicit Name, so it is serialized under its member name, unlike the short keys
        /// used by the other members.
        /// </summary>
        [DataMember]
        public bool EinkImage { get; set; } = default(bool);

        /// <summary>
        /// Only booksfrom those in library
        /// </summary>
        [DataMember(Name="library")]
        public bool IsLibraryUnlimited { get; set; } = default(bool);

        public override string ToString()
        {
            // Lists the flags for logging; limit, offset, collection and image width are left out.
            return $"search for '{SearchPhrase}', unl={OnlyUnlimited}, audio={AllowAudio}, " +
                   $"type={ItemType}, web={IsFromWeb}, paper={AllowPaper}, isIos={IsFromIos}, isGplay={IsFromGplay}, library={IsLibraryUnlimited}";
        }
    }
}
