using Ralmetra.Mobile.Db.DataAccess;

namespace Ralmetra.Mobile.Db.Shelves
{
    /// <summary>
    /// The shelf repository as the legacy database migration resolves it.
    /// </summary>
    public interface IMigrationShelvesRepository : IRealmRepository
    {
    }
}
