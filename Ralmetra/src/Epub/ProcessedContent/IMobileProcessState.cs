/*
 * Processing state extended with a settable set of chunk anchors, chunk builders paired with their
 * sizes, a JustStoredChunk flag and a fallback hyphenation language.
 */
using Ralmetra.Core.Epub.Reader;

namespace Ralmetra.Epub.ProcessedContent
{
    public interface IMobileProcessState : IProcessState
    {
        HashSet<string> ChunkAnchors { get; set; }
        List<(ProcessedChapterChunk.Builder builder, int size)> ChunkBuilders { get; }

        bool JustStoredChunk { get; set; }

        string HyphenationFallbackLanguage { get; }
    }
}
