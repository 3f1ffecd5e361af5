using System.ComponentModel;
using Optional;
using Ralmetra.Mobile.Db.Models;
using Ralmetra.Mobile.Db.Publications.Models;

namespace Ralmetra.Mobile.Db.TextFragments.Models
{
    /// <summary>
    /// A bookmark: a named place in a publication's text.
    /// </summary>
    public interface IBookmark : ISynchronizableItem, INotifyPropertyChanged
    {
        IPublication Publication { get; }

        long TextStart { get; }

        Option<string> Name { get; }

        System.Guid LocalId { get; }

        System.DateTimeOffset CreatedDate { get; }
    }
}
