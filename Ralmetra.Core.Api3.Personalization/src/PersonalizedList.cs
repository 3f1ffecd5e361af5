/*
 * One titled, subtitled group of books with a UTC expiry, serialized under short keys.
 */
using Ralmetra.Core.Api3.Common;

using System;
using System.Runtime.Serialization;

namespace Ralmetra.Core.Api3.Personalization
{
    [DataContract]
    public sealed class PersonalizedList
    {
        [DataMember(Name = "title")]
        public string Title { get; set; }

        [DataMember(Name = "sub")]
        public string Subtitle { get; set; }

        [DataMember(Name = "books")]
        public BookItem[] Books { get; set; }

        [DataMember(Name = "expires")]
        public DateTime ExpirationUtc { get; set; }

        public override string ToString()
        {
            // Shows the title and book count, e.g. "Picks [3]"; a null Books array counts as 0.
            return string.Format("{0} [{1}]", Title, (Books == null ? 0 : Books.Length));
        }
    }
}
