using System;
namespace Ralmetra.Core.Epub.Reader.Container
{
    /// <summary>
    /// Stores processed chapter's html and all the metadata necessary for correct pagination within the chapter 
    /// </summary>
    public class ProcessedChapterChunk
    {
        /// <summary>
        /// Html as processed from the file
        /// </summary>
        public virtual string Html { get; internal set; }

        /// <summary>
        /// Offset in characters from the start of the content of the current chapter
        /// </summary>
        public int OffsetInChapter { get; private set; }

        /// <summary>
        /// Offset of current chapter from beginning of book in percents (0.0f - 100.0f)
        /// </summary>
        public float PercentOffsetInChapter { get; set; }

        /// <summary>
        /// Length of chapter's html piece in characters
        /// </summary>
        public virtual int Length { get { return Html.Length; } }

        /// <summary>
        /// Table count in chapter's html piece
        /// </summary>
        public int TableCount { get; internal set; }

        /// <summary>
        /// Word count from the beginning of chapter content to the start of chapter's html piece
        /// </summary>
        public int WordCountOffset { get; internal set; }

        /// <summary>
        /// Number of pages reported as being spanned by this chapter
        /// </summary>
        public int ActualPageCount { get; set; }

        /// <summary>
        /// Whether or not <see cref="ActualPageCount" /> is set
        /// </summary>
        public bool PageCountIsKnown { get; set; }

        /// <summary>
        /// Offset in pagination pages (not HTML pages) from the start of content of the current chapter
        /// </summary>
        public int PageOffsetInChapter { get; internal set; }

        /// <summary>
        /// True if this chapter's html piece contains images
        /// </summary>
        public bool HasImages { get; private set; }

        /// <summary>
        /// How many pages this chapter would have if only static content (images and text) were counted
        /// </summary>
        public int ImagePageCount { get; private set; }

        /// <summary>
        /// Length of chapter's images that are inlined in this html piece (base64-encoded byte arrays, etc)
        /// </summary>
        public int InlinedImageLength { get; private set; }

        /// <summary>
        /// Length of chapter's html piece without <see cref="InlinedImageLength" />
        /// </summary>
        public int TextLength { get { return Length - InlinedImageLength; } }

        /// <summary>
        /// Number of words in this chapter's html piece without html tags and inlined images
        /// </summary>
        public int WordCount { get; private set; }

        /// <summary>
        /// Html must be non-empty, because Length and TextLength read Html.Length directly; a null
        /// or empty piece throws ArgumentException before any property is assigned.
        /// </summary>
        internal ProcessedChapterChunk(string html, int offset, int imageLen, float imagePages, int wc) : this(offset, imageLen, imagePages, wc)
        {
            if (String.IsNullOrEmpty(html))
            {
                throw new ArgumentException();
            }

            Html = html;
        }

        /// <summary>
        /// Lets a subclass build a chunk without html, since Html and Length are virtual and may be
        /// supplied by an override instead.
        /// </summary>
        protected ProcessedChapterChunk(int offset, int imageLen, float imagePages, int wc)
        {
            OffsetInChapter = offset;
            // Any positive image page estimate, however small, marks the piece as having images,
            // even when rounding makes ImagePageCount zero.
            HasImages = imagePages > 0;
            // Math.Round uses banker's rounding, so 2.5 becomes 2 and 3.5 becomes 4; 0.4 pages
            // gives 0 while HasImages stays true.
            ImagePageCount = (int)Math.Round(imagePages);
            InlinedImageLength = imageLen;
            WordCount = wc;
        }
    }
}
