// Stand-in for the Majestic12 HTML parser: a tag the parser is told about, with its attributes.
using System;

namespace Majestic12
{
    public class ParserTagData
    {
        public readonly string sTag;
        public readonly string[] sAttributes;

        /// <param name="tag">tag name as the parser reports it (lower case, with its prefix)</param>
        /// <param name="attributes">comma-separated attribute names; may be empty</param>
        public ParserTagData(string tag, string attributes)
        {
            sTag = tag;
            sAttributes = (attributes ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
