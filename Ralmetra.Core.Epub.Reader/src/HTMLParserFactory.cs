/*
 * Builds a fresh Majestic12 HTMLparser on each call: it drops comments and scripts, keeps raw
 * HTML, decodes entities and reads UTF-8; the chapter processor then calls Init, ParseNext and
 * Close on it.
 */
using Majestic12;
using System.Text;

namespace Ralmetra.Core.Epub.Reader
{
    public class HTMLParserFactory : IHtmlParserFactory
    {
        /// <summary>
        /// Creates initialized <see cref="HTMLparser"/>
        /// </summary>
        public HTMLparser Create()
        {
            // Keeping raw HTML matters because the chapter processor copies each chunk's oHTML
            // into its output unchanged.
            var parser = new HTMLparser
            {
                bAutoExtractBetweenTagsOnly = false,
                bAutoKeepComments = false,
                bAutoKeepScripts = false,
                bCompressWhiteSpaceBeforeTag = true,
                bKeepRawHTML = true,
                bDecodeEntities = true,
                bDecodeMiniEntities = true
            };

            parser.SetChunkHashMode(false);
            parser.SetEncoding(Encoding.UTF8);

            return parser;
        }
    }
}
