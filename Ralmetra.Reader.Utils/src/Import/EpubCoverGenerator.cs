using System.IO;
using System.IO.Compression;
using Daltevan.Storage;
using Daltevan.Storage.Zip;
using Ralmetra.Core.Epub;
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Reader.IO;

namespace Ralmetra.Reader.Utils.Import
{
    /// <summary>
    /// Generates covers for epub files.
    /// </summary>
    class EpubCoverGenerator : ICoverGenerator
    {
        /// <summary>
        /// Builds a generator that keeps no state.
        /// </summary>
        public EpubCoverGenerator()
        {
        }

        /// <summary>
        /// Writes the cover image that the EPUB at filePath names (or its first or largest image) to
        /// coverFile; throws when the book has no image.
        /// </summary>
        public void SaveCover(string filePath, string coverFile)
        {
            using (IStorageProvider zip = new ZipStorage(ZipFile.OpenRead(filePath), true, true))
            using (var epub = new EpubStructure(zip))
            {
                var cover = new ZipCoverFinder(epub.GetSpine(), epub.GetManifest(), epub.Cover, zip).FindCover();
                if (cover == null)
                    throw new FileNotFoundException("no cover image in " + filePath);
                using (var input = zip.GetFile(cover.ArchivePath).OpenRead())
                using (var output = FileWorker.Open(coverFile, FileMode.Create))
                {
                    input.CopyTo(output);
                }
            }
        }
    }
}
