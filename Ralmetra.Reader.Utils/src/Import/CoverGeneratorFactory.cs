using System;
using Ralmetra.Reader.Db.Documents;

namespace Ralmetra.Reader.Utils.Import
{
    public static class CoverGeneratorFactory
    {
        /// <summary>
        /// Creates a cover generator for a file of given type
        /// </summary>
        /// <param name="type">Type of file to examine</param>
        /// <returns>A cover generator</returns>
        public static ICoverGenerator CreateCoverGenerator(ContentType type)
        {
            // Only EPUB gets a cover generator. Every other type throws NotSupportedException,
            // which the importer catches when it generates the cover.
            switch (type)
            {
                case ContentType.Epub:
                    return new EpubCoverGenerator();
                case ContentType.Pdf:
                    throw new NotSupportedException();
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
