/*
 * Data contract holding a lector's numeric id and URL segment, serialized as "id" and "us".
 */
using System.Runtime.Serialization;

namespace Ralmetra.Core.Api3.Common
{
    [DataContract]
    public sealed class LectorKey
    {
        [DataMember(Name = "id")]
        public long Id { get; set; }

        [DataMember(Name = "us")]
        public string UrlSegment { get; set; }
    }
}
