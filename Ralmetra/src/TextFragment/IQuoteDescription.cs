/*
 * Declares a quote's position and look: publication, chapter index and offset, selected text,
 * colour, and optional local and remote ids.
 */
using System;
using Microsoft.Maui.Graphics;
using Optional;

namespace Ralmetra.TextFragment
{
    public interface IQuoteDescription
    {
        Guid PublicationLocalId { get; }
        short ChapterIndex { get; }
        int Offset { get; }
        string SelectedText { get; }
        Color Color { get; }
        Option<Guid> LocalId { get; }
        Option<Guid> RemoteId { get; }
    }
}
