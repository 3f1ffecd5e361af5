/*
 * Repository contract for personalized publication lists. It imports server PersonalizedList
 * objects, clears what is stored, and exposes queryable views of every list or only the lists not
 * yet expired.
 */
using System.Collections.Generic;
using System.Linq;
using Ralmetra.Core.Api3.Personalization;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.PersonalizedLists.Models;

namespace Ralmetra.Mobile.Db.PersonalizedLists
{
    public interface IPersonalizedListsRepository : IRealmRepository
    {
        void Clear();
        IQueryable<IPersonalizedPublicationList> GetAllPersonalizedPublicationLists();
        IQueryable<IPersonalizedPublicationList> GetAllNotExpiredPersonalizedPublicationLists();
        void ImportPersonalizedLists(IEnumerable<PersonalizedList> personalizedPublicationLists);
    }
}
