using System.Text;
using System.Text.RegularExpressions;
using Majestic12;
using Ralmetra.Core.Epub.Reader.Container;

namespace Ralmetra.Epub;

/// <summary>
/// Finds a text in the book's chapters, case-insensitively and across soft hyphens, and tells each
/// place by the file position the reader's word wrappers carry (byte offsets as the chapter
/// processor counts them).
/// </summary>
public class EpubSearchEngine : IEpubSearchEngine
{
    private static readonly char[] WordSeparators = { ' ', '\u00A0' };
    private static readonly char[] TrimChars = { ' ', '\t', '\n', '\r', '\u00A0' };
    private static readonly Regex SoftHyphens = ProcessedContent.ChapterProcessor.SoftHyphens;
    private static readonly Regex Whitespace = new("\\s+", RegexOptions.Compiled);

    private readonly IEpubContentService _epubContentService;
    private readonly Func<IChapter, int, double> _percentForPosition;
    private readonly Func<HTMLparser> _parserFactory;

    public EpubSearchEngine(IEpubContentService epubContentService, Func<IChapter, int, double> percentForPosition, Func<HTMLparser> parserFactory)
    {
        _epubContentService = epubContentService ?? throw new ArgumentNullException(nameof(epubContentService));
        _percentForPosition = percentForPosition ?? throw new ArgumentNullException(nameof(percentForPosition));
        _parserFactory = parserFactory ?? throw new ArgumentNullException(nameof(parserFactory));
    }

    public async Task SearchInEbook(IChapter[] chapters, string searchText, IObserver<EpubSearchResult> obs, CancellationToken token)
    {
        if (chapters == null) throw new ArgumentNullException(nameof(chapters));
        if (searchText == null) throw new ArgumentNullException(nameof(searchText));
        if (obs == null) throw new ArgumentNullException(nameof(obs));

        try
        {
            foreach (var chapter in chapters)
            {
                if (token.IsCancellationRequested)
                {
                    break;
                }

                var rawContent = await _epubContentService.GetRawContent(chapter, token);
                foreach (var result in SearchInChapter(chapter, rawContent, searchText, token))
                {
                    obs.OnNext(result);
                }
            }

            obs.OnCompleted();
        }
        catch (Exception e)
        {
            obs.OnError(e);
        }
    }

    public IEnumerable<EpubSearchResult> SearchInChapter(IChapter chapter, string rawContent, string searchText, CancellationToken token)
    {
        if (chapter == null) throw new ArgumentNullException(nameof(chapter));
        if (rawContent == null) throw new ArgumentNullException(nameof(rawContent));
        if (searchText == null) throw new ArgumentNullException(nameof(searchText));

        return Search(chapter, rawContent, searchText, token);
    }

    private IEnumerable<EpubSearchResult> Search(IChapter chapter, string rawContent, string searchText, CancellationToken token)
    {
        var phrase = Whitespace.Replace(SoftHyphens.Replace(searchText, string.Empty), " ").Trim();
        if (phrase.Length == 0 || token.IsCancellationRequested)
        {
            yield break;
        }

        var text = ReadBodyText(rawContent);
        var index = 0;
        while (!token.IsCancellationRequested
               && (index = text.Text.ToString().IndexOf(phrase, index, StringComparison.CurrentCultureIgnoreCase)) >= 0)
        {
            var end = index + phrase.Length;
            var hyphens = text.HyphensBefore[end - 1] - text.HyphensBefore[index];
            var position = text.WordPositions[index];
            yield return new EpubSearchResult(chapter, chapter.Title, position, text.Text.ToString(index, phrase.Length),
                phrase.Length + hyphens, _percentForPosition(chapter, position));
            index = end;
        }
    }

    private sealed class BodyText
    {
        public StringBuilder Text { get; } = new();
        public List<int> WordPositions { get; } = new();
        public List<int> HyphensBefore { get; } = new();
        public int Hyphens { get; set; }

        public void Append(char c, int wordPosition)
        {
            Text.Append(c);
            WordPositions.Add(wordPosition);
            HyphensBefore.Add(Hyphens);
        }
    }

    /// <summary>
    /// The body's text with words separated by single spaces, each character paired with the file
    /// position of its word; the positions are counted as the chapter processor's WrapText does.
    /// </summary>
    private BodyText ReadBodyText(string rawContent)
    {
        var result = new BodyText();
        var parser = _parserFactory();
        try
        {
            var encoding = Encoding.UTF8;
            parser.Init(encoding.GetBytes(rawContent));
            var inBody = false;
            HTMLchunk chunk;
            while ((chunk = parser.ParseNext()) != null)
            {
                if (chunk.oType == HTMLchunkType.OpenTag && string.Equals(chunk.sTag, "body", StringComparison.OrdinalIgnoreCase))
                {
                    inBody = true;
                }
                else if (chunk.oType == HTMLchunkType.CloseTag && string.Equals(chunk.sTag, "body", StringComparison.OrdinalIgnoreCase))
                {
                    inBody = false;
                }
                else if (inBody && chunk.oType == HTMLchunkType.Text && !string.IsNullOrEmpty(chunk.oHTML))
                {
                    AppendText(result, chunk.oHTML, chunk.iChunkOffset, encoding);
                }
            }
        }
        finally
        {
            parser.Close();
        }

        return result;
    }

    private static void AppendText(BodyText result, string text, int offset, Encoding encoding)
    {
        var startsWithWhitespace = char.IsWhiteSpace(text[0]) || text[0] == '\u00A0';
        var trimmed = text.Trim(TrimChars);
        if (trimmed.Length == 0)
        {
            return;
        }

        if (startsWithWhitespace && result.Text.Length > 0 && result.Text[^1] != ' ')
        {
            result.Append(' ', result.WordPositions[^1]);
        }

        var position = offset + (startsWithWhitespace ? 1 : 0);
        var wordStart = position;
        var buffer = new char[1];
        for (var i = 0; i < trimmed.Length; i++)
        {
            var c = trimmed[i];
            buffer[0] = c;
            position += encoding.GetByteCount(buffer);
            if (Array.IndexOf(WordSeparators, c) >= 0)
            {
                if (result.Text.Length > 0 && result.Text[^1] != ' ')
                {
                    result.Append(' ', wordStart);
                }

                wordStart = position;
                continue;
            }

            var hyphen = SoftHyphens.Match(trimmed, i);
            if (hyphen.Success && hyphen.Index == i)
            {
                result.Hyphens++;
                for (var j = 1; j < hyphen.Length; j++)
                {
                    buffer[0] = trimmed[i + j];
                    position += encoding.GetByteCount(buffer);
                }

                i += hyphen.Length - 1;
                continue;
            }

            result.Append(c, wordStart);
        }

        if (char.IsWhiteSpace(text[^1]) || text[^1] == '\u00A0')
        {
            result.Append(' ', wordStart);
        }
    }
}
