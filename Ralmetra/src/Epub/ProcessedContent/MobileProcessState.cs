using Ralmetra.Core.Epub.Reader;

namespace Ralmetra.Epub.ProcessedContent;

/// <summary>
/// The standard process state plus what the mobile processor needs to cut the body into chunks.
/// </summary>
public class MobileProcessState : ProcessState, IMobileProcessState
{
    public MobileProcessState(string hyphenationFallbackLanguage)
    {
        HyphenationFallbackLanguage = hyphenationFallbackLanguage ?? throw new ArgumentNullException(nameof(hyphenationFallbackLanguage));
    }

    public HashSet<string> ChunkAnchors { get; set; } = new();

    public List<(ProcessedChapterChunk.Builder builder, int size)> ChunkBuilders { get; } = new();

    public bool JustStoredChunk { get; set; }

    public string HyphenationFallbackLanguage { get; }

    /// <summary>
    /// How deep the parser is inside the body's elements; a chunk is cut only at depth 0.
    /// </summary>
    public int BodyDepth { get; set; }

    /// <summary>
    /// First file offset and first word number of the chunk being collected.
    /// </summary>
    public int ChunkStartOffset { get; set; } = -1;

    public int ChunkStartWordNo { get; set; }
}
