/*
 * Lowercase string constants for HTML and SVG element names, plus the reader's own word and
 * whitespace wrapper elements and their prebuilt tags.
 */
namespace Ralmetra.Core.Epub.Reader
{
    public static class HtmlTags
    {
        public const string A = "a";
        public const string Body = "body";
        public const string Div = "div";
        public const string Dl = "dl";
        public const string H1 = "h1";
        public const string H2 = "h2";
        public const string H3 = "h3";
        public const string H4 = "h4";
        public const string H5 = "h5";
        public const string H6 = "h6";
        public const string Html = "html";
        public const string Head = "head";
        public const string Image = "image";
        public const string Img = "img";
        public const string Li = "li";
        public const string Link = "link";
        public const string Meta = "meta";
        public const string Ol = "ol";
        public const string P = "p";
        public const string Script = "script";
        public const string Svg = "svg";
        public const string Table = "table";
        public const string Title = "title";
        public const string Tr = "tr";
        public const string Ul = "ul";

        /// <summary>
        /// Short custom element names for wrapping single words and whitespace runs, so each
        /// wrapped word adds only a few characters such as &lt;w&gt;&lt;/w&gt;.
        /// </summary>
        public const string RalmetraWordWrapper = "w";
        public const string RalmetraWhitespaceWrapper = "ws";

        /// <summary>
        /// Built from the name constants at compile time so the tags stay in step with them; this
        /// one is "&lt;/ws&gt;", and WordWrapperCloseTag is "&lt;/w&gt;".
        /// </summary>
        public const string WhitespaceWrapperCloseTag = "</" + RalmetraWhitespaceWrapper + ">";
        public const string WhitespaceWrapperOpenTag = "<" + RalmetraWhitespaceWrapper + ">";
        public const string WordWrapperCloseTag = "</" + RalmetraWordWrapper + ">";

    }
}
