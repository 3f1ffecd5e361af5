using System;
using Optional;
using Ralmetra.Mobile.Db.Publications.Models;

namespace Ralmetra.Mobile.Db.TextFragments.Models
{
    /// <summary>
    /// A stored text fragment, which is a bookmark or a quote as IsBookmark says.
    /// </summary>
    public interface ITextFragment : IBookmark, IQuote
    {
        Guid LocalId { get; }

        new long TextStart { get; }

        bool IsBookmark { get; }

        DateTimeOffset CreatedDate { get; }

        void UpdateContent(string content);

        void UpdateIsBookmark(bool isBookmark);

        void UpdatePublication(IPublication publication);

        void UpdateTextStart(long textStart);

        void SetAsSynchronized();

        void MarkAsRemoved();
    }
}
