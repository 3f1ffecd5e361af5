using System;

namespace Ralmetra.Core.Epub.Reader
{
    /// <summary>
    /// Pairs a chapter with the container its file is read from; neither may be null.
    /// </summary>
    public class ProcessorArgs
    {
        public ProcessorArgs(
            Container.IChapter chapter,
            Container.IEpubContainer epubContainer)
        {
            Chapter = chapter ?? throw new ArgumentNullException(nameof(chapter));
            EpubContainer = epubContainer ?? throw new ArgumentNullException(nameof(epubContainer));
        }

        /// <summary>
        /// Gets chapter that existing file needs to be loaded 
        /// and processed from.
        /// </summary>
        public Container.IChapter Chapter { get; }
        /// <summary>
        /// Gets <see cref="Container.IEpubContainer"/> that represents
        /// initially loaded zip file for epub publication.
        /// </summary>
        public Container.IEpubContainer EpubContainer { get; }
    }
}
