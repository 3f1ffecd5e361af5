/*
 * Stores a personalized list in Realm with its title, subtitle and expiry, keyed by a generated
 * GUID string. The list does not store its books. PublicationsValue is a backlink that Realm fills
 * from every PersonalizedPublication whose list link points here. Publications exposes that
 * backlink through the interface and is marked Ignored, so Realm does not persist it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Ralmetra.Mobile.Db.Models;
using Optional;
using Realms;

namespace Ralmetra.Mobile.Db.PersonalizedLists.Models
{
    public class PersonalizedPublicationList : RealmObject, IPersonalizedPublicationList, IPersistedItem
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

        public string Title { get; set; }

        public string Subtitle { get; set; }

        /// <summary>
        /// The repository's not-expired query compares this value with the current UTC time.
        /// </summary>
        public DateTimeOffset ExpirationUtc { get; set; }

        [Backlink(nameof(PersonalizedPublication.PersonalizedPublicationListValue))]
        public IQueryable<PersonalizedPublication> PublicationsValue { get; }

        [Ignored]
        public IEnumerable<IPersonalizedPublication> Publications => this.PublicationsValue;
    }
}
