using Ralmetra.Core.Epub.Reader.Extensions;
using Majestic12;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ralmetra.Core.Epub.Reader
{
    /// <summary>
    /// Holds the state of the <see cref="StandardChapterProcessor{TProcessedChapter}"/>
    /// when processing the chapter.
    /// </summary>
    public class ProcessState : IProcessState
    {
        /// <summary>
        /// bodyContentSize only sets the starting capacity of BodyContent; the builder still grows
        /// past it.
        /// </summary>
        public ProcessState(int bodyContentSize = 120000)
        {
            HtmlAndHeadContent = new StringBuilder(500);
            BodyTag = new StringBuilder(100);
            BodyContent = new StringBuilder(bodyContentSize);
            HtmlCloseTags = new StringBuilder(20);
        }

        private int _chunkStartFileOffset;

        public StringBuilder HtmlAndHeadContent { get; }

        public StringBuilder BodyTag { get; }

        public bool InBodyContent { get; set; }

        public StringBuilder BodyContent { get; }

        /// <summary>
        /// Open tags without their own handler go here; a subclass may override it to change the
        /// default.
        /// </summary>
        public virtual Func<IProcessState, HTMLchunk, ProcessorArgs, IProcessState> DefaultTagOpenHandler { get; }
            = ProcessStateExtensions.HandleDefaultTagOpen;

        public virtual Func<IProcessState, HTMLchunk, ProcessorArgs, IProcessState> DefaultTagCloseHandler { get; }
            = ProcessStateExtensions.HandleDefaultTagClose;

        public StringBuilder HtmlCloseTags { get; }

        /// <summary>
        /// Starts true, since chunks before the body belong to the html and head part.
        /// </summary>
        public bool InHtmlAndHeadTags { get; set; } = true;

        public HTMLchunk CurrentChunk { get; set; }

        public bool InTitleTag { get; set; }

        public bool InSvgTag { get; set; }

        public HashSet<Container.IChapter> LinkedChapters { get; set; } = new HashSet<Container.IChapter>();

        /// <summary>
        /// Normal: true
        /// Invisible Divs(soft masks): False
        /// </summary>
        public bool RawCopyCurrentChunk { get; set; }

        public List<(string tag, string attributes)> TagsOpenedInBody { get; set; }

        public int TotalFilePositionCount { get; set; }

        public int ChunkFilePositionCount { get; set; }

        public int ChapterWordCount { get; set; }

        public int ChunkTotalTextLength { get; set; }
        /// <summary>
        /// Setting a start past the current end moves the end up too, so start never exceeds end;
        /// setting a lower start leaves the end alone.
        /// </summary>
        public int ChunkStartFileOffset
        {
            get => _chunkStartFileOffset;
            set
            {
                if (value > ChunkEndFileOffset)
                {
                    ChunkEndFileOffset = value;
                }
                _chunkStartFileOffset = value;
            }
        }

        public int ChunkEndFileOffset { get; set; }

        /// <summary>
        /// Word count before the current chunk, e.g. Total 120 with Chunk 20 gives 100.
        /// </summary>
        public int ChunkStartFileOffsetIndex => TotalFilePositionCount - ChunkFilePositionCount;

        /// <summary>
        /// Number of characters in the current div,
        /// used for determining if the div is visible
        /// </summary>
        public int DivTextCount { get; set; }

        /// <summary>
        /// Current div open tag
        /// </summary>
        public string DivOpen { get; set; }

        /// <summary>
        /// <see cref="ChunkStartFileOffset"/> of the current div.
        /// Used for removing invisible divs and remembering their offset.
        /// </summary>
        public int DivOpenPosition { get; set; }

        /// <summary>
        /// <see cref="ChunkStartFileOffsetIndex"/> of the current div.
        /// Used for removing empty/invisible divs.
        /// </summary>
        public int DivOpenInText { get; set; }

        /// <summary>
        /// Current div nest level (1 if not nested)
        /// Higher than 1 means current div is nested in an invisible div 
        /// but is also visible.
        /// </summary>
        public int DivNestLevel { get; set; }

        /// <summary>
        /// Invisible div nest level
        /// Tracked to remove content in visible nested divs as well.
        /// </summary>
        public int DivInvisibleNestLevel { get; set; }

        /// <summary>
        /// Is the current div set to be removed.
        /// Only an invisible div can be removed.
        /// </summary>
        public bool DivInvisible { get; set; }

        /// <summary>
        /// <see cref="ChunkStartFileOffsetIndex"/> of the last div set to be removed.
        /// Used for determining if the div is directly inside of another
        /// and which one should be removed.
        /// </summary>
        public int LastEmptyDivInText { get; set; }

        /// <summary>
        /// Last div set to be removed.
        /// Used for determining if the div is directly inside of another one
        /// and setting it to be removed as well (only if it is not visible).
        /// </summary>
        public string LastEmptyDivOpen { get; set; }

        /// <summary>
        /// Is current tag is the last open tag on the stack and it is a link
        /// </summary>
        public bool IsLastTagForLink()
        {
            // Also false when no tag is open in the body or the list is null.
            return TagsOpenedInBody?.LastOrDefault().tag == "a";
        }

        public bool UseHyphenation { get; set; }
    }
}
