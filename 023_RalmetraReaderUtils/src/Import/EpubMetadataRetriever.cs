using Ralmetra.Core.Epub;

namespace Ralmetra.Reader.Utils.Import
{
    class EpubMetadataRetriever : IMetadataRetriever
    {
        private readonly Metadata meta;
        
        /// <summary>
        /// Title and Author read from meta directly, so callers check HasMetadata before using
        /// them.
        /// </summary>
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
