using System;

namespace Ralmetra.Core.Epub.Reader.Container
{
	/// <summary>
	/// Represents small continuous part (as continuous and small as possible) of either
	/// processed HTML or <see cref="ProcessedChapter.Blocks" />.
	/// </summary>
	public class ProcessedChapterChunk
	{
		/// <summary>
		/// Written through the HasImages setter only; no getter reads it here.
		/// </summary>
		private bool hasImages;

		/// <summary>
		/// Processed HTML assigned to this chunk. Usable if this instance belongs to HTML chunks.
		/// </summary>
		public virtual String Html { get;  internal set; }

		/// <summary>
		/// Offset of the beginning of this chunk in terms of characters in the chapter.
		/// </summary>
		public int OffsetInChapter { get;  private set; }

		public float PercentOffsetInChapter { get; set; }

		/// <summary>
		/// Length of this instance in terms of characters.
		/// </summary>
		public virtual int Length { get { return Html.Length; } }

		/// <summary>
		/// Sum of all tables contained in this chapter. This property tells how much effective number
		/// of pages would become lower due to tables which cannot be paginated.
		/// </summary>
		public int TableCount { get; internal set; }

		/// <summary>
		/// Assigned only by code in this assembly; likely the running word total before this chunk,
		/// but not checked here.
		/// </summary>
		public int WordCountOffset { get;  internal set; }

		public int ActualPageCount { get; set; }

		public bool PageCountIsKnown { get; set; }

		public int PageOffsetInChapter { get;  internal set; }

		private bool HasImages {
			set { hasImages = value;
			}
		}
		/// <summary>
		/// Number of pages in a book this chapter (or part of it ) occupies if page layout was only
		/// occupied by images. Beware that size of some images is ignored. References to an unknown
		/// image cause it's size to be considered zero. In order to compute correct number of pages
		/// you should add page count of all chapters, not just the actual one because some chapter
		/// may be only partially displayed on a single page while others - fully. On the other hand
		/// you should not sum results from pagination algorithm - there may be smarter way to display
		/// multiple (partially covered) chapters on a page.
		/// </summary>
		/// <value>The image page count.</value>
		public int ImagePageCount { get; private set; }

		/// <summary>
		/// Gets the length of HTML from all inlined images (which are given as Base64-encoded strings).
		/// </summary>
		/// <value>The inlined image len.</value>
		public int InlinedImageLength { get; private set; }

		/// <summary>
		/// Gets the the length of only text information.
		/// </summary>
		/// <value>The text len.</value>
		public int TextLength{ get { return Length - InlinedImageLength; } }

		/// <summary>
		/// Gets the word count within this HTML.
		/// </summary>
		/// <value>The word count.</value>
		public int WordCount { get; private set; }

		/// <summary>
		/// Offset, inline image length and word count are stored as given, without range checks.
		/// </summary>
		internal ProcessedChapterChunk (string html, int offset, int imageLen, float imagePages, int wc) : this (offset, imageLen, imagePages, wc)
		{
			// Null or empty HTML is rejected, which keeps Length and TextLength from failing or
			// being zero for HTML chunks.
			if (String.IsNullOrEmpty (html)) {
				throw new ArgumentException ();
			}
			Html = html;
		}

		/// <summary>
		/// Derived chunks call this without HTML, so they must override Html or Length; the base
		/// Length dereferences Html.
		/// </summary>
		protected ProcessedChapterChunk (int offset, int imageLen, float imagePages, int wc)
		{
			OffsetInChapter = offset;
			// Even a tiny image share such as 0.1 pages marks the chunk as having images although
			// its rounded page count is 0.
			HasImages = imagePages > 0;
			// Image page count is rounded to nearest, so 1.4 pages gives 1 and 2.5 gives 2
			// (banker's rounding), while any positive fraction still sets the image flag.
			ImagePageCount = (int)Math.Round (imagePages);
			InlinedImageLength = imageLen;
			WordCount = wc;
		}
	}

}
