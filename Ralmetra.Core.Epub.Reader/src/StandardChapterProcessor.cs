/*
 * Turns one EPUB chapter file into processed HTML. The file's bytes are loaded from the container
 * and split into HTML chunks. Each tag chunk goes to a handler looked up by tag name, or to the
 * state's default handler. Body text is rewritten so that every word sits in a `<w fp='offset'>`
 * element and each separator in `<ws>`. Everything else is copied raw into the builders of the
 * shared IProcessState. Subclasses change the behaviour by registering handlers and overriding the
 * virtual hooks, and the finished state is turned into a TProcessedChapter at the end.
 */
using Ralmetra.Core.Epub.Reader.Container;
using Ralmetra.Core.Epub.Reader.Extensions;
using Majestic12;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Ralmetra.Core.Epub.Reader
{
    public class StandardChapterProcessor<TProcessedChapter> : IStandardChapterProcessor<TProcessedChapter>
        where TProcessedChapter : SimpleProcessedChapter
    {
        /// <summary>
        /// Character 160 is the non-breaking space; it is both trimmed from text and treated as a
        /// word separator.
        /// </summary>
        protected const int NonBreakingSpaceCharacterNumber = 160;
        protected const int LastWordBuilderCapacity = 32;
        /// <summary>
        /// Gathers the characters of the word being built; it is shared by every WrapText call on
        /// this instance, and is cleared at the start of each call and after each word.
        /// </summary>
        private readonly StringBuilder _lastWordBuilder = new StringBuilder(LastWordBuilderCapacity);
        /// <summary>
        /// Lookup ignores case, so "DIV" and "div" reach the same handler; a handler returns the
        /// state that the processor uses from then on.
        /// </summary>
        private readonly Dictionary<string, Func<IProcessState, HTMLchunk, ProcessorArgs, IProcessState>> OpenTagHandlers
            = new Dictionary<string, Func<IProcessState, HTMLchunk, ProcessorArgs, IProcessState>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Func<IProcessState, HTMLchunk, ProcessorArgs, IProcessState>> CloseTagHandlers
            = new Dictionary<string, Func<IProcessState, HTMLchunk, ProcessorArgs, IProcessState>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Registers the built-in handlers; Process refuses to run if either table is empty, so
        /// derived constructors must let this run and can then replace entries.
        /// </summary>
        public StandardChapterProcessor()
        {
            AddOrUpdateOpenTagHandler("a", ProcessStateExtensions.HandleATagOpen);
            AddOrUpdateOpenTagHandler("body", ProcessStateExtensions.HandleBodyTagOpen);
            AddOrUpdateOpenTagHandler("div", ProcessStateExtensions.HandleDivTagOpen);
            AddOrUpdateOpenTagHandler("h1", ProcessStateExtensions.HandleHTagOpen);
            AddOrUpdateOpenTagHandler("h2", ProcessStateExtensions.HandleHTagOpen);
            AddOrUpdateOpenTagHandler("h3", ProcessStateExtensions.HandleHTagOpen);
            AddOrUpdateOpenTagHandler("h4", ProcessStateExtensions.HandleHTagOpen);
            AddOrUpdateOpenTagHandler("h5", ProcessStateExtensions.HandleHTagOpen);
            AddOrUpdateOpenTagHandler("h6", ProcessStateExtensions.HandleHTagOpen);
            AddOrUpdateOpenTagHandler("html", ProcessStateExtensions.HandleHtmlTagOpen);
            AddOrUpdateOpenTagHandler("img", ProcessStateExtensions.HandleImageTagOpen);
            AddOrUpdateOpenTagHandler("image", ProcessStateExtensions.HandleImageTagOpen);
            AddOrUpdateOpenTagHandler("li", ProcessStateExtensions.HandleListTagOpen);
            AddOrUpdateOpenTagHandler("ul", ProcessStateExtensions.HandleListTagOpen);
            AddOrUpdateOpenTagHandler("link", ProcessStateExtensions.HandleLinkTagOpen);
            AddOrUpdateOpenTagHandler("meta", ProcessStateExtensions.HandleMetaTagOpen);
            AddOrUpdateOpenTagHandler("script", ProcessStateExtensions.HandleScriptTagOpen);
            AddOrUpdateOpenTagHandler("svg", ProcessStateExtensions.HandleSvgTagOpen);
            AddOrUpdateOpenTagHandler("title", ProcessStateExtensions.HandleTitleTagOpen);
            AddOrUpdateOpenTagHandler("tr", ProcessStateExtensions.HandleTrTagOpen);

            AddOrUpdateCloseTagHandler("body", ProcessStateExtensions.HandleBodyTagClose);
            AddOrUpdateCloseTagHandler("div", ProcessStateExtensions.HandleDivTagClose);
            AddOrUpdateCloseTagHandler("head", ProcessStateExtensions.HandleHeadTagClose);
            AddOrUpdateCloseTagHandler("svg", ProcessStateExtensions.HandleSvgTagClose);
            AddOrUpdateCloseTagHandler("title", ProcessStateExtensions.HandleTitleTagClose);
        }

        protected void AddOrUpdateOpenTagHandler(string tagName,
            Func<IProcessState, HTMLchunk, ProcessorArgs, IProcessState> handler)
        {
            // The indexer overwrites any existing entry, so the last registration for a tag wins.
            OpenTagHandlers[tagName] = handler;
        }

        protected void AddOrUpdateCloseTagHandler(string tagName,
            Func<IProcessState, HTMLchunk, ProcessorArgs, IProcessState> handler)
        {
            CloseTagHandlers[tagName] = handler;
        }

        public bool EnableProcessLog { get; set; }

        /// <summary>
        /// processState must be non-null and should be fresh, because each chunk is appended to the
        /// builders it already holds.
        /// </summary>
        public TProcessedChapter Process(ProcessorArgs args, IProcessState processState, IHtmlParserFactory htmlParserFactory)
        {
            if (args == null) throw new ArgumentNullException(nameof(args));
            if (htmlParserFactory == null) throw new ArgumentNullException(nameof(htmlParserFactory));
            if (OpenTagHandlers.Count == 0) throw new InvalidOperationException("Please add at least one OpenTagHandler. Remember to call base constructor.");
            if (CloseTagHandlers.Count == 0) throw new InvalidOperationException("Please add at least one CloseTagHandler. Remember to call base constructor.");

            Log("Process started for chapter .Href=" + args.Chapter.Href + " .Title=" + args.Chapter.Title);
            var stopwatch = Stopwatch.StartNew();

            // The parser is created outside the try, so a failing Create leaves nothing to close;
            // after that, the finally block closes it and logs the timing even when processing
            // throws.
            var parser = htmlParserFactory.Create();

            try
            {
                var bytes = args.EpubContainer.GetContent(args.Chapter.ZipPath);
                parser.Init(bytes);

                // The chunk is stored on the state before any handler runs, so handlers can read
                // it; parsing ends when ParseNext returns null.
                while ((processState.CurrentChunk = parser.ParseNext()) != null)
                {
                    var currChunk = processState.CurrentChunk;
                    currChunk.oHTML = currChunk.oHTML.AsOneLine();

                    // always copy other types of chunks by default
                    processState.RawCopyCurrentChunk = !processState.DivInvisible;

                    ProcessLog($"chunk .oType={currChunk.oType} .oHTML={currChunk.oHTML}");

                    // Chunk types other than the three below are only copied raw, unless an
                    // invisible div suppresses them.
                    switch (currChunk.oType)
                    {
                        // DivTextCount is reset to 1 for every opening tag, not only for div.
                        case HTMLchunkType.OpenTag:
                            // Div opened, set DivTextCount to 1 to determine if it is empty or not
                            processState.DivTextCount = 1;

                            // use custom tag handler if present, otherwise use the default one
                            if (OpenTagHandlers.TryGetValue(currChunk.sTag, out var openHandler))
                            {
                                // The returned state replaces the local reference, so a handler
                                // may swap in another instance for the rest of the loop.
                                processState = openHandler(processState, currChunk, args);
                            }
                            else
                            {
                                processState = processState.DefaultTagOpenHandler(processState, currChunk, args);
                            }
                            break;

                        case HTMLchunkType.CloseTag:
                            // use custom tag handler if present, otherwise use the default one
                            if (CloseTagHandlers.TryGetValue(currChunk.sTag, out var closeHandler))
                            {
                                processState = closeHandler(processState, currChunk, args);
                            }
                            else
                            {
                                processState = processState.DefaultTagCloseHandler(processState, currChunk, args);
                            }
                            break;

                        case HTMLchunkType.Text:
                            // Title text is never raw-copied from here.
                            if (processState.InTitleTag)
                            {
                                processState.RawCopyCurrentChunk = false;
                            }
                            // only the text/content between html and body tags
                            else if (processState.InBodyContent
                                        && !processState.InSvgTag
                                        && !processState.DivInvisible
                                        && !string.IsNullOrEmpty(currChunk.oHTML))
                            {
                                // Trim() with no arguments removes all Unicode white space,
                                // including the non-breaking space.
                                var isOnlyWhitespace = currChunk.oHTML.Trim().Length == 0;

                                // Whitespace-only chunks are neither wrapped nor counted as words;
                                // they are still copied raw, except before any body content
                                // exists, so leading blank text in the body is dropped.
                                if (isOnlyWhitespace)
                                {
                                    // if the chunk text is white space/empty and we don't yet have any content in the body
                                    // don't copy it. Do not remove this condition.
                                    if (processState.InBodyContent && processState.BodyContent.Length == 0)
                                    {
                                        processState.RawCopyCurrentChunk = false;
                                    }
                                    break;
                                }

                                // Div text length increase
                                processState.DivTextCount += currChunk.oHTML.Length;

                                // Measured before and after, so ChunkTotalTextLength grows by the
                                // generated markup: "Hi" at offset 100 becomes `<w
                                // fp='100'>Hi</w>`, which adds 18.
                                var builderLengthBefore = processState.BodyContent.Length;

                                // iChunkOffset is the chunk's position in the file, and WrapText
                                // advances it by the encoded byte length of each character.
                                var wordCount = WrapText(parser.oEnc,
                                    currChunk.oHTML,
                                    currChunk.iChunkOffset,
                                    processState.BodyContent,
                                    processState.IsLastTagForLink(),
                                    processState.UseHyphenation);

                                // Both counters grow together; ChunkStartFileOffsetIndex is their
                                // difference, so it stays fixed while text is added.
                                processState.ChunkFilePositionCount += wordCount;
                                processState.TotalFilePositionCount += wordCount;

                                // The wrapped text has already been written to BodyContent, so a
                                // raw copy would duplicate it.
                                processState.RawCopyCurrentChunk = false;

                                processState.ChunkTotalTextLength += processState.BodyContent.Length - builderLengthBefore;
                            }

                            break;
                    }

                    if (processState.RawCopyCurrentChunk)
                    {
                        ProcessLog($"appending chunk .oHTML={currChunk.oHTML}");

                        // The extension picks the target builder for the chunk and returns the
                        // state to keep using.
                        processState = processState.AppendToProperStringBuilder(currChunk);
                    }

                    // Runs for every chunk, whether it was copied or not.
                    FinishProcessingForCurrentHtmlChunk(processState, currChunk, args);
                }

                return BuildProcessedChapter(processState, args);
            }
            finally
            {
                parser.Close();
                Log($"Process finished in {stopwatch.ElapsedMilliseconds} ms");
            }
        }

        /// <summary>
        /// Default no-op hook that runs after each chunk is handled.
        /// </summary>
        protected virtual void FinishProcessingForCurrentHtmlChunk(IProcessState processState, HTMLchunk currChunk, ProcessorArgs args)
        {
        }

        protected virtual TProcessedChapter BuildProcessedChapter(IProcessState processState, ProcessorArgs args)
        {
            // The cast succeeds only when TProcessedChapter is SimpleProcessedChapter itself; any
            // derived chapter type needs this method overridden, or it throws
            // InvalidCastException.
            return (TProcessedChapter)new SimpleProcessedChapter(new HtmlContentParts(processState.HtmlAndHeadContent.ToString(),
                processState.BodyTag.ToString(),
                processState.HtmlCloseTags.ToString()), args.Chapter, processState.ChapterWordCount);
        }

        public static string GetWordWrapperOpenTag(long fileOffset)
        {
            // For example, offset 100 yields `<w fp='100'>`.
            return $"<w fp='{fileOffset}'>";
        }

        /// <summary>
        /// Wraps text in span tags where each span is one word.
        /// Adds .xhtml position to each span tag.
        /// </summary>
        public int WrapText(Encoding enc, string text, int offset, StringBuilder sb, bool isLink, bool useHyphenation)
        {
            // Words are built in a local builder and added to sb only at the end, so an all-blank
            // input leaves sb untouched. Only space and the non-breaking space split words, so
            // tabs or newlines inside the trimmed text stay part of a word.
            var localBuilder = new StringBuilder();
            var convertBuffor = new char[1];

            var wordCount = 0;

            // Trailing white space is removed by the trim below and is written back after the loop
            // as a single `<ws> </ws>`.
            var hadWhiteSpace = text.Length > 0 && char.IsWhiteSpace(text[text.Length - 1]);
            var startedWithWhiteSpace = text.Length > 0 && char.IsWhiteSpace(text[0]);

            if (startedWithWhiteSpace)
            {
                // always leave one white space at the beginning
                localBuilder.Append(' ');
            }

            // Leading white space advances the offset by exactly one, however many characters are
            // trimmed.
            var currentIndex = offset + (startedWithWhiteSpace ? 1 : 0);

            text = text.Trim(TrimChars);

            // The leading space already put in localBuilder is discarded with it.
            if (text.Length == 0)
            {
                // nothing to append after we trim the white space
                return 0;
            }

            var startValue = currentIndex;

            _lastWordBuilder.Remove(0, _lastWordBuilder.Length);

            for (var i = 0; i < text.Length; i++)
            {
                var character = text[i];

                convertBuffor[0] = character;
                // Offsets count encoded bytes, not characters: in UTF-8, "é" adds 2.
                currentIndex += enc.GetByteCount(convertBuffor);

                // The last character always falls through, so the final word is flushed even
                // without a separator after it.
                if (Array.IndexOf(WhiteSpaceChars, character) == -1
                    && i < text.Length - 1)
                {
                    // Base case, append to _lastWordBuilder until
                    // next white space or end of input
                    _lastWordBuilder.Append(character);
                    continue;
                }

                var lastWordBuilderIsEmpty = _lastWordBuilder.Length == 0;
                // A separator with no word pending, such as the second of two spaces, is appended
                // bare without a `<ws>` element.
                if (lastWordBuilderIsEmpty
                    && i != text.Length - 1)
                {
                    localBuilder.Append(character);
                    continue;
                }

                var isLastChar = i == text.Length - 1;

                // After the trim the last character is never a separator, so it always belongs to
                // the final word.
                if (isLastChar)
                {
                    // we are at the end of the text
                    _lastWordBuilder.Append(character);
                }

                // valid chunk to process - one word
                localBuilder.Append(GetWordWrapperOpenTag(startValue));

                var isLastWrapper = i == text.Length - 1;

                // The hook may return a different builder; its content is what gets written into
                // the word element.
                var trimmed = HandleSpecialChars(_lastWordBuilder, isLink);

                localBuilder.Append(trimmed);

                // Only space or the non-breaking space can reach here, so ASCII means a plain
                // space, and the non-breaking space is written as the &nbsp; entity.
                if (!isLastWrapper)
                {
                    localBuilder.Append("</w>");
                    localBuilder.Append("<ws>");

                    // append current char, if it is a white space char and append white space
                    if (character <= 127)
                    {
                        localBuilder.Append(character);
                    }
                    else
                    {
                        localBuilder.Append("&nbsp;");
                    }

                    localBuilder.Append("</ws>");
                }

                ++wordCount;
                // currentIndex already includes the separator's bytes: for "Hi there" at offset
                // 100, "Hi" gets fp 100 and "there" gets fp 103.
                startValue = currentIndex;

                if (isLastWrapper)
                {
                    localBuilder.Append("</w>");
                }

                _lastWordBuilder.Remove(0, _lastWordBuilder.Length);
            }

            if (hadWhiteSpace)
            {
                // write a space separately
                // if we end with a whitespace char then the algorithm omits it
                localBuilder.Append("<ws>");
                localBuilder.Append(' ');
                localBuilder.Append("</ws>");
            }

            // Soft hyphens are kept only when hyphenation is on; the default removal hook does
            // nothing.
            if (!useHyphenation)
            {
                // Remove all soft hyphens (Unicode 00AD)
                RemoveSoftHyphens(localBuilder);
            }

            sb.Append(localBuilder);

            return wordCount;
        }

        /// <summary>
        /// Default returns the word unchanged; isLink is true when the innermost open body tag is
        /// `&lt;a&gt;`.
        /// </summary>
        public virtual StringBuilder HandleSpecialChars(StringBuilder input, bool isLink)
        {
            return input;
        }

        protected virtual void RemoveSoftHyphens(StringBuilder localBuilder)
        {
        }

        protected void ProcessLog(string message)
        {
            // Per-chunk messages reach Log only when EnableProcessLog is set, prefixed with
            // "Process ".
            if (EnableProcessLog)
            {
                Log("Process " + message);
            }
        }

        /// <summary>
        /// Override for logging
        /// </summary>
        protected virtual void Log(string message)
        {
        }

        /// <summary>
        /// TrimChars strips tabs and line breaks as well, while WhiteSpaceChars, the word
        /// separators, holds only space and the non-breaking space.
        /// </summary>
        private static readonly char[] TrimChars = {' ', '\t', '\n', '\r', Convert.ToChar(NonBreakingSpaceCharacterNumber)};
        private static readonly char[] WhiteSpaceChars = {' ', Convert.ToChar(NonBreakingSpaceCharacterNumber)};
    }
}
