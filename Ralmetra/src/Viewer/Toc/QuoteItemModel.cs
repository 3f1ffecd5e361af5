using System;
using Microsoft.Maui.Graphics;
using Ralmetra.Mobile.Db.TextFragments.Models;

namespace Ralmetra.Viewer.Toc
{
    /// <summary>
    /// A quote as the quotes tab shows it: its text and its highlight colour (stored as hex).
    /// </summary>
    public class QuoteItemModel : IQuoteItemModel
    {
        public QuoteItemModel(IQuote quote)
        {
            if (quote == null)
            {
                throw new ArgumentNullException(nameof(quote));
            }

            // IQuote carries neither id nor date: the stored fragment behind it does.
            var fragment = quote as ITextFragment;
            LocalId = fragment?.LocalId ?? Guid.Empty;
            Position = quote.TextStart;
            Content = quote.Content.ValueOr(string.Empty);
            Color = quote.Color.Map(Color.FromArgb).ValueOr(Colors.Transparent);
            FormattedTime = fragment?.CreatedDate.ToLocalTime().ToString("g") ?? string.Empty;
        }

        public long Position { get; }
        public Guid LocalId { get; }
        public string FormattedTime { get; }
        public string Content { get; }
        public Color Color { get; }
    }
}
