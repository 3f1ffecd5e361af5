/*
 * Holds the rel and href attributes of a link tag and writes them back as a self-closing link
 * element, leaving out empty attributes.
 */
using System;
using System.Linq;
using System.Text;
using Majestic12;

namespace Ralmetra.Core.Epub
{
    public sealed class Link
    {
        public String Rel
        {
            get;
            private set;
        }

        public String Href
        {
            get;
            private set;
        }

        internal Link(HTMLchunk chunk)
        {
            // A null chunk throws ArgumentNullException.
            if (chunk == null) throw new ArgumentNullException("chunk");
            Rel = chunk.GetAttributeValue("rel");
            Href = chunk.GetAttributeValue("href");
        }

        /// <summary>
        /// Values are written as stored after the element name, followed by a line break.
        /// </summary>
        internal void Save(StringBuilder sb)
        {
            sb.Append("<link");
            if (!String.IsNullOrEmpty(Rel))
            {
                sb.AppendFormat(" rel=\"{0}\"", Rel);
            }
            if (!String.IsNullOrEmpty(Href))
            {
                sb.AppendFormat(" href=\"{0}\"", Href);
            }
            sb.Append(" />").AppendLine();
        }
    }
}
