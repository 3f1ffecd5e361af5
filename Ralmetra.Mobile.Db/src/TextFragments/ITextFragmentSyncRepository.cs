using System.Collections.Generic;
using Ralmetra.Core.Comm.Data.ListItems.CustomSync;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.Publications.Models;

namespace Ralmetra.Mobile.Db.TextFragments
{
    /// <summary>
    /// What the notes sync does with a publication's bookmarks and quotes.
    /// </summary>
    public interface ITextFragmentSyncRepository : IRealmRepository
    {
        void ImportRemoteTextFragments(IEnumerable<AbstractSyncItem> abstractSyncItems, IPublication publication);

        void UpdateAfterSync(IPublication publication);
    }
}
