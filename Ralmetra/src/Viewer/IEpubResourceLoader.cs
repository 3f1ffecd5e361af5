/*
 * Declares lookup of an epub resource by path, yielding a stream and a string together, or
 * nothing.
 */
using System.IO;
using Optional;

namespace Ralmetra.Viewer
{
    // ReSharper disable once InconsistentNaming
    public interface IEpubResourceLoader
    {
        Option<(Stream, string)> GetEpubResourceContent(string path);
    }
}
