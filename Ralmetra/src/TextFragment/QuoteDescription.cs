using System;
using Microsoft.Maui.Graphics;
using Optional;

namespace Ralmetra.TextFragment
{
    /// <summary>
    /// A quote selected in a chapter. Without a colour the reader's colour for new quotes is used;
    /// without ids the quote is new.
    /// </summary>
    public class QuoteDescription : IQuoteDescription
    {
        public QuoteDescription(Guid publicationLocalId, short chapterIndex, int offset, string selectedText,
            Color color = null, Option<Guid> localId = default, Option<Guid> remoteId = default)
        {
            PublicationLocalId = publicationLocalId;
            ChapterIndex = chapterIndex;
            Offset = offset;
            SelectedText = selectedText ?? throw new ArgumentNullException(nameof(selectedText));
            Color = color;
            LocalId = localId;
            RemoteId = remoteId;
        }

        public Guid PublicationLocalId { get; }
        public short ChapterIndex { get; }
        public int Offset { get; }
        public string SelectedText { get; }
        public Color Color { get; }
        public Option<Guid> LocalId { get; }
        public Option<Guid> RemoteId { get; }
    }
}
