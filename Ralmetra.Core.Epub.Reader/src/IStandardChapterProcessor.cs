/*
 * Contract for turning processor args into a processed chapter, using shared state and parsers
 * from a factory.
 */
using Ralmetra.Core.Epub.Reader.Container;
using Majestic12;

namespace Ralmetra.Core.Epub.Reader
{
    /// <summary>
    /// Covariant out lets a processor of a derived chapter type be used as one of
    /// SimpleProcessedChapter.
    /// </summary>
    public interface IStandardChapterProcessor<out TProcessedChapter>
        where TProcessedChapter : SimpleProcessedChapter
    {
        bool EnableProcessLog { get; set; }

        TProcessedChapter Process(ProcessorArgs args, IProcessState processState, IHtmlParserFactory htmlParserFactory);
    }

    public interface IHtmlParserFactory
    {
        HTMLparser Create();
    }
}
