/*
 * Splits one parsed text chunk into words, writing wrapped output into a StringBuilder, with
 * options for non-ASCII encoding and soft-hyphen entities.
 */
using Ralmetra.Core.Epub.Reader.Container;
using Majestic12;
using System.Text;

namespace Ralmetra.Core.Epub.Reader.Words
{
    public interface IWordSplitStrategy
    {
        bool EncodeNonAscii { get; set; }
        bool OmitShyEntities { get; set; }
        string TagWrapperBegin { get; set; }
        string TagWrapperEnd { get; set; }

        TextSplitResult SplitText(StringBuilder sb, HTMLchunk chunk, Encoding enc, ProcessedChapter chapter);
    }
}
