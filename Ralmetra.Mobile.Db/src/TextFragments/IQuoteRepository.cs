using System.Linq;
using Ralmetra.Mobile.Db.DataAccess;
using Ralmetra.Mobile.Db.TextFragments.Models;

namespace Ralmetra.Mobile.Db.TextFragments
{
    public interface IQuoteRepository : ITextFragmentWriteRepository
    {
        IQueryable<IQuote> GetAllQuotes();
    }
}
