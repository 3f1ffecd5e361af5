using Ralmetra.Mobile.Db.DataAccess;

namespace Ralmetra.Mobile.Db.Search
{
    public interface IRecentSearchPhraseRepository : IRealmRepository
    {
        /// <summary>
        /// Forgets every recent search phrase (on logout).
        /// </summary>
        void Clear();
    }
}
