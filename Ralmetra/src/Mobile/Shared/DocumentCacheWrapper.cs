using Ralmetra.Mobile.Common;
using Ralmetra.Reader.Db.Cache;

namespace Ralmetra.Mobile.Shared
{
    /// <summary>
    /// The older document database's cache behind the shared IDocumentCache.
    /// </summary>
    public class DocumentCacheWrapper : IDocumentCache
    {
        public void FinishUpdater()
        {
            DocumentCache.FinishUpdater();
        }
    }
}
