/*
 * String constants for HTML attribute names used in chapter markup, including the reader's own
 * RalmetraFilePosition attribute written as fp.
 */
namespace Ralmetra.Core.Epub.Reader
{
    public static class HtmlAttrs
    {
        public const string Href = "href";
        public const string Id = "id";
        public const string Lang = "lang";
        public const string Name = "name";
        public const string Src = "src";
        public const string Style = "style";
        public const string XmlLang = "xml:lang";
        public const string RalmetraFilePosition = "fp";
    }
}
