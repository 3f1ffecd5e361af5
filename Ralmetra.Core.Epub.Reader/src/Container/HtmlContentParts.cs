/*
 * Keeps an HTML document split into head, the text after the head, and the tail; the constructor
 * rejects null for each, so all three properties are non-null.
 */
using System;

namespace Ralmetra.Core.Epub.Reader.Container
{
    public class HtmlContentParts
    {
        public HtmlContentParts(String head, String afterHead, String tail)
        {
            Head = head ?? throw new ArgumentNullException("head");
            AfterHead = afterHead ?? throw new ArgumentNullException("afterHead");
            Tail = tail ?? throw new ArgumentNullException("tail");
        }

        public String Head { get; }
        public String AfterHead { get; }
        public String Tail { get; }
    }
}
