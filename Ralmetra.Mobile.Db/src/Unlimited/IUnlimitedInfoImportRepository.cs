using System.Collections.Generic;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.LegacyDB.Models;

namespace Ralmetra.Mobile.Db.Unlimited
{
    /// <summary>
    /// The legacy import and the clean-up of the stored unlimited info.
    /// </summary>
    public interface IUnlimitedInfoImportRepository : IRealmRepository
    {
        void ImportLegacyData(IEnumerable<UnlimitedInfoDto> data);

        void RemoveAllData();
    }
}
