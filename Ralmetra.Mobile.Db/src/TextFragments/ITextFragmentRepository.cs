using Ralmetra.Mobile.Db.DataAccess;

namespace Ralmetra.Mobile.Db.TextFragments
{
    public interface ITextFragmentRepository : IRealmRepository
    {
        /// <summary>
        /// Removes every bookmark and quote (on logout).
        /// </summary>
        void Clear();
    }
}
