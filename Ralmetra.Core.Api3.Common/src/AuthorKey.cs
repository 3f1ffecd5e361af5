/*
 * Data contract holding a numeric id and a URL segment, serialized under the short keys "id" and
 * "us".
 */
using System.Runtime.Serialization;

namespace Ralmetra.Core.Api3.Common
{
    [DataContract]
    public sealed class AuthorKey
    {
        [DataMember(Name = "id")]
        public long Id { get; set; }

        [DataMember(Name = "us")]
        public string UrlSegment { get; set; }
    }
}
