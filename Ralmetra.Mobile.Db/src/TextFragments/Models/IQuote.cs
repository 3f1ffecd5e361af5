using System.ComponentModel;
using Optional;
using Ralmetra.Mobile.Db.Models;
using Ralmetra.Mobile.Db.Publications.Models;

namespace Ralmetra.Mobile.Db.TextFragments.Models
{
    /// <summary>
    /// A quote: a marked stretch of an ebook's text with its content and colour.
    /// </summary>
    public interface IQuote : ISynchronizableItem, INotifyPropertyChanged
    {
        IEbook Ebook { get; }

        long TextStart { get; }

        long TextLength { get; }

        Option<string> Content { get; }

        Option<string> Color { get; }
    }
}
