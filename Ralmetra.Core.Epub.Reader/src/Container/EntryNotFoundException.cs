/*
 * Thrown when a path has no entry in the EPUB archive; the message includes that path.
 */
using System;

namespace Ralmetra.Core.Epub.Reader.Container
{
    public class EntryNotFoundException : EpubContainerException
    {
        internal EntryNotFoundException(String path) :
            base("Unable to find file " + path + " in epub")
        {
            // nothing
        }
    }
}
