/*
 * Declares a disposable view over a book's container of files: sizes, bytes and streams by path,
 * an entry listing, a path test and a cover finder.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Ralmetra.Core.Epub
{
    public interface IAbstractFileSystem : IDisposable
    {
        long GetFileSize(string zipPath);

        byte[] GetFileContent(string path);

        IEnumerable<string> ListAll();

        bool TestPath(string path);

        Stream OpenReader(string path);

        ICoverFinder CreateCoverFinder (ContentItem[] spine, ContentItem[] manifest, ContentItem cover);
    }
}
