/*
 * Declares the position, local id and formatted time shared by text fragment items, and a quote
 * item that adds content and colour.
 */
using System;
using Microsoft.Maui.Graphics;

namespace Ralmetra.Viewer.Toc
{
    public interface ITextFragmentItemModel
    {
        long Position { get;}
        Guid LocalId { get; }
        string FormattedTime { get; }
    }

    public interface IQuoteItemModel: ITextFragmentItemModel
    {
        string Content { get;  }
        Color Color { get; }
    }
}
