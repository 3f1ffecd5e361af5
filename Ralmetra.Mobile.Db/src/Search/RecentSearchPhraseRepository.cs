using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Search.Models;
using Realms;

namespace Ralmetra.Mobile.Db.Search
{
    internal class RecentSearchPhraseRepository : RealmRepository, IRecentSearchPhraseRepository
    {
        public RecentSearchPhraseRepository(Realm realm) : base(realm)
        {
        }

        public void Clear() => Clear<RecentSearchPhrase>();
    }
}
