/*
 * Stores one book entry in Realm, keyed by a generated GUID string. It holds catalogue, title,
 * author and cover values and the ebook and audiobook flags, which the repository import fills in.
 * PersonalizedPublicationListValue is the stored link to the parent list, and the list's backlink
 * follows it in reverse. LocalId parses the key lazily, in the same way as the other models.
 */
using System;
using Ralmetra.Core.Api3.Common;
using Optional;
using Realms;

namespace Ralmetra.Mobile.Db.PersonalizedLists.Models
{
    public class PersonalizedPublication : RealmObject, IPersonalizedPublication
    {
        [PrimaryKey]
        public string LocalIdValue { get; set; } = Guid.NewGuid().ToString();

        private Option<Guid> _localId = Option.None<Guid>();

        public Guid LocalId
        {
            get
            {
                if (_localId.ValueOr(Guid.Empty) == Guid.Empty)
                {
                    _localId = LocalIdValue.SomeNotNull().Map(Guid.Parse);
                }

                return _localId.ValueOr(Guid.Empty);
            }
        }
        
        public IPersonalizedPublicationList PersonalizedPublicationList => this.PersonalizedPublicationListValue;
        
        /// <summary>
        /// Setting this link is what makes the book appear in the parent list's PublicationsValue.
        /// </summary>
        public PersonalizedPublicationList PersonalizedPublicationListValue { get; set; }

        public long RemoteId { get; set; }

        public string CatalogueUrl { get; set; }

        public string Title { get; set; }

        public string Author { get; set; }

        public string CoverUrl { get; set; }

        public bool IsEbook { get; set; }

        public bool IsAudiobook { get; set; }
    }
}
