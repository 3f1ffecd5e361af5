/*
 * Saves the personalized lists received from the API into Realm and reads them back. An import is
 * a full replace: inside a single write it removes every existing publication and list. It then
 * adds each incoming list, followed by its books, each linked to that new list. Clear performs the
 * removal alone. The two read methods return Realm queries over all lists or over the lists that
 * have not expired.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.PersonalizedLists.Models;
using Realms;

namespace Ralmetra.Mobile.Db.PersonalizedLists
{
    internal class PersonalizedListsRepository : RealmRepository, IPersonalizedListsRepository
    {
        public PersonalizedListsRepository(Realm realm) : base(realm)
        {
        }

        public void Clear()
        {
            // Realm allows removals only inside a write transaction, which is why this goes
            // through Write and does not call ClearInternal directly.
            Write(ClearInternal);
        }

        private void ClearInternal()
        {
            // Both types are removed in full, including any publication that has no list.
            Realm.RemoveAll<PersonalizedPublication>();
            Realm.RemoveAll<PersonalizedPublicationList>();
        }

        public void ImportPersonalizedLists(IEnumerable<Core.Api3.Personalization.PersonalizedList> personalizedLists)
        {
            if (personalizedLists == null)
            {
                throw new ArgumentNullException(nameof(personalizedLists));
            }

            Write(() =>
            {
                // Lists missing from the input disappear, and an empty input leaves the store
                // empty.
                ClearInternal();

                foreach (var personalizedList in personalizedLists)
                {
                    // SpecifyKind only relabels the time as UTC without converting it, so an
                    // incoming 08:00 is stored as 08:00 with a zero offset.
                    var importedList = new PersonalizedPublicationList
                    {
                        ExpirationUtc = DateTime.SpecifyKind(personalizedList.ExpirationUtc, DateTimeKind.Utc),
                        Subtitle = personalizedList.Subtitle,
                        Title = personalizedList.Title
                    };

                    Realm.Add(importedList);

                    // A null or empty Books collection still stores the list, just with no
                    // publications.
                    if (personalizedList.Books?.Any() == true)
                    {
                        foreach (var book in personalizedList.Books)
                        {
                            // The list was added before this point, so the link points to an
                            // object Realm already manages.
                            var pub = new PersonalizedPublication
                            {
                                Author = book.Author,
                                CatalogueUrl = book.CatalogueUrl,
                                CoverUrl = book.CoverUrl,
                                PersonalizedPublicationListValue = importedList,
                                RemoteId = book.Id,
                                Title = book.Title,
                                IsEbook = book.IsEbook,
                                IsAudiobook = book.IsAudiobook
                            };

                            Realm.Add(pub);
                        }
                    }
                }
            });
        }

        public IQueryable<IPersonalizedPublicationList> GetAllPersonalizedPublicationLists()
        {
            // Realm results are live, so this query shows later imports and clears.
            return Realm.All<PersonalizedPublicationList>();
        }

        public IQueryable<IPersonalizedPublicationList> GetAllNotExpiredPersonalizedPublicationLists()
        {
            // A list is returned only if it expires strictly after now, so one expiring at exactly
            // this instant is left out.
            return Realm.All<PersonalizedPublicationList>().Where(pl => pl.ExpirationUtc > DateTimeOffset.UtcNow);
        }
    }
}
