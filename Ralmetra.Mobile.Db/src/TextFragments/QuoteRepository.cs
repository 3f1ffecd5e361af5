/*
 * Exposes quotes as the stored text fragments whose IsBookmark flag is false, so quotes and
 * bookmarks split one fragment type between them.
 */
using System.Linq;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.TextFragments.Models;
using Realms;
using Ralmetra.Core.Utils.Client.Log;

namespace Ralmetra.Mobile.Db.TextFragments
{
    internal class QuoteRepository : TextFragmentsRepository, IQuoteRepository
    {
        public QuoteRepository(Realm realm, ILogService logService) : base(realm)
        {
        }

        public IQueryable<IQuote> GetAllQuotes()
        {
            return GetAllTextFragments().Where(x => x.IsBookmark == false);
        }
    }
}
