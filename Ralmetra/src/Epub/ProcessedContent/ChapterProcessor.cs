using System.Text;
using System.Text.RegularExpressions;
using Majestic12;
using Optional;
using Ralmetra.Core.Epub.Reader;
using Ralmetra.Core.Epub.Reader.Container;

namespace Ralmetra.Epub.ProcessedContent;

/// <summary>
/// The standard chapter processor that also cuts the chapter body into chunks: a chunk ends at the
/// first top-level element boundary after its html reached the length limit, so the reader loads
/// a long chapter piece by piece.
/// </summary>
public class ChapterProcessor : StandardChapterProcessor<ProcessedChapter>, IChapterProcessor
{
    private static readonly HashSet<string> VoidTags = new(StringComparer.OrdinalIgnoreCase)
    {
        "area", "br", "col", "hr", "img", "image", "input", "link", "meta", "source", "wbr"
    };

    internal static readonly Regex SoftHyphens = new("\u00AD|&shy;|&#173;|&#x0*ad;", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public ChapterProcessor(int chunkTextLengthLimit)
    {
        if (chunkTextLengthLimit <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(chunkTextLengthLimit));
        }

        ChunkTextLengthLimit = Option.Some(chunkTextLengthLimit);
    }

    public Option<int> ChunkTextLengthLimit { get; }

    protected override void FinishProcessingForCurrentHtmlChunk(IProcessState processState, HTMLchunk currChunk, ProcessorArgs args)
    {
        if (processState is not MobileProcessState state)
        {
            return;
        }

        state.JustStoredChunk = false;
        var isOpenTag = currChunk.oType == HTMLchunkType.OpenTag;
        var isCloseTag = currChunk.oType == HTMLchunkType.CloseTag;

        if (isOpenTag && string.Equals(currChunk.sTag, "body", StringComparison.OrdinalIgnoreCase))
        {
            state.ChunkStartOffset = currChunk.iChunkOffset + currChunk.iChunkLength;
            state.ChunkStartWordNo = state.TotalFilePositionCount;
            return;
        }

        if (!state.InBodyContent)
        {
            if (isCloseTag && string.Equals(currChunk.sTag, "body", StringComparison.OrdinalIgnoreCase))
            {
                StoreChunk(state, currChunk.iChunkOffset);
            }

            return;
        }

        if (isOpenTag)
        {
            var id = currChunk.GetParamValue("id");
            if (!string.IsNullOrEmpty(id))
            {
                state.ChunkAnchors.Add(id);
            }

            if (!VoidTags.Contains(currChunk.sTag) && !currChunk.IsInstantCloseTag())
            {
                state.BodyDepth++;
            }

            return;
        }

        if (isCloseTag)
        {
            state.BodyDepth = Math.Max(0, state.BodyDepth - 1);
        }

        var limitReached = ChunkTextLengthLimit
            .Map(limit => state.BodyContent.Length >= limit)
            .ValueOr(false);

        if (state.BodyDepth == 0 && limitReached)
        {
            StoreChunk(state, currChunk.iChunkOffset + currChunk.iChunkLength);
        }
    }

    private static void StoreChunk(MobileProcessState state, int endFileOffset)
    {
        var content = state.BodyContent.ToString();
        if (content.Length == 0 && state.ChunkBuilders.Count > 0)
        {
            return;
        }

        var startOffset = Math.Max(0, state.ChunkStartOffset);
        var builder = new ProcessedChapterChunk.Builder(content,
            state.ChunkAnchors,
            startOffset,
            Math.Max(startOffset, endFileOffset - 1),
            state.ChunkStartWordNo,
            state.TotalFilePositionCount - state.ChunkStartWordNo);
        state.ChunkBuilders.Add((builder, content.Length));

        state.BodyContent.Clear();
        state.ChunkAnchors = new HashSet<string>();
        state.ChunkStartOffset = endFileOffset;
        state.ChunkStartWordNo = state.TotalFilePositionCount;
        state.JustStoredChunk = true;
    }

    protected override ProcessedChapter BuildProcessedChapter(IProcessState processState, ProcessorArgs args)
    {
        if (processState is not MobileProcessState state)
        {
            throw new ArgumentException($"{nameof(ChapterProcessor)} needs a {nameof(MobileProcessState)}", nameof(processState));
        }

        // A body left open (or a chapter with no body) still gives its collected text as the last chunk.
        if (state.BodyContent.Length > 0 || state.ChunkBuilders.Count == 0)
        {
            StoreChunk(state, state.CurrentChunk?.iChunkOffset ?? state.ChunkStartOffset);
        }

        var builders = state.ChunkBuilders.Select(x => x.builder).ToList();
        var totalWords = builders.Sum(b => b.WordsCount);
        var chunks = new List<ProcessedChapterChunk>(builders.Count);
        var wordsBefore = 0;
        for (var i = 0; i < builders.Count; i++)
        {
            var builder = builders[i];
            // Without words (e.g. only images) every chunk gets an equal share.
            var start = totalWords > 0 ? (decimal)wordsBefore / totalWords : (decimal)i / builders.Count;
            var end = i == builders.Count - 1
                ? 1m
                : totalWords > 0 ? (decimal)(wordsBefore + builder.WordsCount) / totalWords : (decimal)(i + 1) / builders.Count;
            chunks.Add(builder.WithPercentRange(start, end));
            wordsBefore += builder.WordsCount;
        }

        return new ProcessedChapter(new HtmlContentParts(state.HtmlAndHeadContent.ToString(),
                state.BodyTag.ToString(),
                state.HtmlCloseTags.ToString()),
            chunks,
            args.Chapter);
    }

    /// <summary>
    /// Writes characters outside ASCII and the tag brackets as html entities, so the chunk's html
    /// stays plain ASCII whatever encoding the page is shown in.
    /// </summary>
    public override StringBuilder HandleSpecialChars(StringBuilder input, bool isLink)
    {
        if (input == null)
        {
            throw new ArgumentNullException(nameof(input));
        }

        var text = input.ToString();
        var output = new StringBuilder(text.Length);
        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];
            if (c == '<')
            {
                output.Append("&lt;");
            }
            else if (c == '>')
            {
                output.Append("&gt;");
            }
            else if (c > 127)
            {
                var codePoint = char.IsSurrogatePair(text, i) ? char.ConvertToUtf32(text[i], text[++i]) : c;
                output.Append("&#").Append(codePoint).Append(';');
            }
            else
            {
                output.Append(c);
            }
        }

        return output;
    }

    protected override void RemoveSoftHyphens(StringBuilder localBuilder)
    {
        var text = SoftHyphens.Replace(localBuilder.ToString(), string.Empty);
        localBuilder.Clear().Append(text);
    }
}
