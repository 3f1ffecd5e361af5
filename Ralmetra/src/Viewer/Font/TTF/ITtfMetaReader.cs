/*
 * Declares reading TTF metadata for a set of file paths into one result sequence.
 */
using System.Collections.Generic;

namespace Ralmetra.Viewer.Font.TTF
{
    public interface ITtfMetaReader
    {
        IEnumerable<TtfMeta> ReadFiles(IEnumerable<string> ttfPaths);
    }
}
