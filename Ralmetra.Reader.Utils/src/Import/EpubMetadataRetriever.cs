/*
 * Opens the EPUB archive once, in the constructor, keeps only its Metadata object and disposes the
 * archive and structure. HasMetadata reports whether that object exists, while Title and Author
 * dereference it, so Importer checks HasMetadata before reading them.
 */
using System.IO.Compression;
using Daltevan.Storage.Zip;
using Ralmetra.Core.Epub;

namespace Ralmetra.Reader.Utils.Import
{
    class EpubMetadataRetriever : IMetadataRetriever
    {
        private readonly Metadata meta;

        /// <summary>
        /// Reads the metadata of the EPUB file at path.
        /// </summary>
        public EpubMetadataRetriever(string path)
        {
            using (var zip = new ZipStorage(ZipFile.OpenRead(path), true, true))
            using (var epub = new EpubStructure(zip))
            {
                meta = epub.Meta;
            }
        }
        
        public bool HasMetadata 
        {
            get { return meta != null; }
        }
        public string Title 
        {
            get { return meta.Title; } 
        }
        public string Author 
        {
            get { return meta.Author; }
        }
        public Metadata Meta
        {
            get { return meta; }
        }
    }
}
