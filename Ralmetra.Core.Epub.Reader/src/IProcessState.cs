/*
 * Mutable state shared while chapter HTML is processed chunk by chunk. Flags record whether
 * processing is inside html/head, body, title or svg. Separate builders collect the head content,
 * the body tag, the body content and the closing tags. Counters track file positions, words and
 * text length, with further fields following div nesting and empty divs.
 */
using Ralmetra.Core.Epub.Reader.Container;
using Majestic12;
using System;
using System.Collections.Generic;
using System.Text;

namespace Ralmetra.Core.Epub.Reader
{
    public interface IProcessState
    {
        /// <summary>
        /// Handlers receive the state, the chunk and the args and return an IProcessState, so a
        /// handler can pass processing on to another state object.
        /// </summary>
        Func<IProcessState, HTMLchunk, ProcessorArgs, IProcessState> DefaultTagOpenHandler { get; }
        Func<IProcessState, HTMLchunk, ProcessorArgs, IProcessState> DefaultTagCloseHandler { get; }
        bool InHtmlAndHeadTags { get; set; }
        StringBuilder HtmlAndHeadContent { get; }
        StringBuilder BodyTag { get; }
        bool InBodyContent { get; set; }
        StringBuilder BodyContent { get; }
        StringBuilder HtmlCloseTags { get; }
        HTMLchunk CurrentChunk { get; set; }
        bool InTitleTag { get; set; }
        bool InSvgTag { get; set; }
        bool RawCopyCurrentChunk { get; set; }
        /// <summary>
        /// Tags opened inside body so far, each with its raw attribute text.
        /// </summary>
        List<(string tag, string attributes)> TagsOpenedInBody { get; set; }

        int TotalFilePositionCount { get; set; }
        int ChunkFilePositionCount { get; set; }
        int ChapterWordCount { get; set; }
        HashSet<IChapter> LinkedChapters { get; set; }
        int ChunkTotalTextLength { get; set; }
        int ChunkStartFileOffset { get; set; }
        int ChunkEndFileOffset { get; set; }
        /// <summary>
        /// Read-only, unlike ChunkStartFileOffset.
        /// </summary>
        int ChunkStartFileOffsetIndex { get; }
        int DivTextCount { get; set; }
        string DivOpen { get; set; }
        int DivOpenPosition { get; set; }
        int DivOpenInText { get; set; }
        int DivNestLevel { get; set; }
        int DivInvisibleNestLevel { get; set; }
        bool DivInvisible { get; set; }
        int LastEmptyDivInText { get; set; }
        string LastEmptyDivOpen { get; set; }
        bool IsLastTagForLink();
        bool UseHyphenation { get; set; }
    }
}
