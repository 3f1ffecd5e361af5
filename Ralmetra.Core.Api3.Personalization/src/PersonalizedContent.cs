/*
 * Wraps a status together with the lists returned for it; Message has no DataMember attribute, so
 * it is not serialized.
 */
using System;
using System.Runtime.Serialization;

namespace Ralmetra.Core.Api3.Personalization
{
    [DataContract]
    public sealed class PersonalizedContent
    {
        [DataMember(Name = "status")]
        public PersonalContentStatus Status { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// A shared zero-length default, so Lists reads as empty rather than null until it is set;
        /// the setter refuses null.
        /// </summary>
        private static readonly PersonalizedList[] EmptyList = new PersonalizedList[0];
        [DataMember(Name = "lists")]
        private PersonalizedList[] lists = EmptyList;
        public PersonalizedList[] Lists
        {
            get
            {
                return lists;
            }

            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                lists = value;
            }
        }
    }
}
