using Ralmetra.Reader.Db.Documents;
using System;
using System.IO;
using Ralmetra.Core.Epub;

using IOFile = System.IO.File;

namespace Ralmetra.Reader.Utils.Import
{
    /// <summary>
    /// Factory to create IMetadataRetriever instances<para/>
    /// </summary>
    public static class MetadataRetrieverFactory
    {
        /// <summary>
        /// Create new IMetadataRetriever instance
        /// </summary>
        /// <param name="type">The type of content file to be processed; can be <see cref="ContentType.Epub"/> or <see cref="ContentType.Pdf"/></param>
        /// <param name="path">The path to the file to be processed</param>
        /// <returns>IMetadataRetriever implementation for specified file type</returns>
        /// <exception cref="NotSupportedException">Passed <paramref name="type"/> 
        /// parameter is not supported 
        /// (or is <see cref="ContentType.NotSupported"/>)</exception>
        public static IMetadataRetriever CreateMetadataRetriever(ContentType type,
                                                                        string path)
        {
            // Only Epub and Pdf have retrievers; any other value, including NotSupported, falls
            // through to the exception below.
            switch (type)
            {
                case ContentType.Epub:
                    return new EpubMetadataRetriever(path);

                case ContentType.Pdf:
                    return new PdfMetadataRetriever(path);
            }

            // The message carries the type name so the caller can tell which content type was
            // rejected.
            throw new NotSupportedException(type.ToString());
        }
    }

    #region implementation types
    /// <summary>
    /// Pdf files expose no metadata here: HasMetadata is always false and Title, Author and Meta
    /// always return null, so callers must check HasMetadata before using them.
    /// </summary>
    internal class PdfMetadataRetriever : IMetadataRetriever
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="path">The path to the pdf content document file</param>
        internal PdfMetadataRetriever(string path)
        {
        }

        /// <summary>
        /// IMETADATA_RET.HasMetadata implementation
        /// </summary>
        public bool HasMetadata { get { return false; } }

        /// <summary>
        /// NOT SUPPORTED; always NULL!
        /// </summary>
        public string Title { get { return null; } }

        /// <summary>
        /// NOT SUPPORTED; always NULL !
        /// </summary>
        public string Author { get { return null; } }

        /// <summary>
        /// NOT SUPPORTED; always NULL !
        /// </summary>
        public Metadata Meta
        {
            // Null rather than an empty Metadata, in line with HasMetadata being false.
            get { return null; }
        }
    }
	#endregion
}
